/*
 * Reads the parameter values filed under the code IPMXASN once per process, keeps them in a static
 * dictionary, and looks up the batch attribute mapping code in it. The first call to
 * GetParametersDallalioController on any instance loads the dictionary through this instance's
 * connection while holding a lock. Later calls on any instance return that same dictionary without
 * going back to the database. Config_BatchAttributeMappingCode passes the cached dictionary and a
 * default value to the static lookup.
 */
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Diagnostics;
using System.Reflection;
using System.Collections.Generic;
using Fensanix.Foundation.Data.Sbo.Providers;
using Fensanix.Foundation.Data.Sbo.BusinessObjects;
using Fensanix.Sbo.Logex.Dallalio.BusinessObjects.Definitions;

namespace Fensanix.Sbo.Logex.Dallalio.Providers {
    public class PmxDallalioGeneralProvider : SboProvider
    {
        private readonly static ILog s_log = LogProvider.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Static, so every instance and connection shares it; it stays null until the first load
        /// and is never reset here.
        /// </summary>
        private static Dictionary<string, PmxParameterValue> s_parametersDallalioController = null;
        private readonly static object s_parametersLock = new object();

        public PmxDallalioGeneralProvider() : base() { }
        public PmxDallalioGeneralProvider(PmxDbConnection conn) : base()
        {
            Connection = conn;
        }

        public Dictionary<string, PmxParameterValue> GetParametersDallalioController() {
            // Double-checked locking: the outer test skips the lock once the dictionary is loaded,
            // and the inner test stops a second thread that was waiting on the lock from loading
            // it again.
            if (s_parametersDallalioController == null) {
                lock (s_parametersLock) {
                    if (s_parametersDallalioController == null) {
                        PmxParameterValueProvider instanceOfParameterValueProvider = new PmxParameterValueProvider(Connection);
                        // Uses the connection of whichever instance calls first; the connections
                        // of later instances never affect the cached values.
                        s_parametersDallalioController = instanceOfParameterValueProvider.GetParameterValuesAsDictionary("IPMXASN", true, true, true, true);
                    }
                }
            }
            // Hands out the shared dictionary itself, so any change a caller makes to it is seen
            // by every other caller.
            return s_parametersDallalioController;
        }

        public string Config_BatchAttributeMappingCode() {
            // Reads parameter SHM-BAMC from the cached parameters; REVISION_NUMBER when it is absent.
            // It is the same code that DallalioController.IDs exposes as an extension parameter.
            return PmxParameterValueProvider.GetParameterValue<string>(GetParametersDallalioController(), PmxDallalioExtensionParameterCodes.BATCHATTRIBUTEMAPPINGCODE, PmxDallalioExtensionParameterCodes.BATCHATTRIBUTEMAPPINGCODE_DEFVAL);
        }
    }
}
