using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Diagnostics;
using System.Reflection;
using System.Collections.Generic;
using Fensanix.Foundation.Data.Sbo.Providers;
using Fensanix.Foundation.Data.Sbo.BusinessObjects;

namespace Fensanix.Sbo.Logex.Dallalio.Providers {
    public class PmxDallalioGeneralProvider : SboProvider
    {
        private readonly static ILog s_log = LogProvider.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private static Dictionary<string, PmxParameterValue> s_parametersDallalioController = null;
        private readonly static object s_parametersLock = new object();

        public PmxDallalioGeneralProvider() : base() { }
        public PmxDallalioGeneralProvider(PmxDbConnection conn) : base()
        {
            Connection = conn;
        }

        /// <summary>
        /// The parameters are read once and kept in a static field, so every later instance reuses
        /// them, whatever its connection. The null check is repeated inside the lock so two threads
        /// that both saw null do not load them twice.
        /// </summary>
        public Dictionary<string, PmxParameterValue> GetParametersDallalioController() {
            if (s_parametersDallalioController == null) {
                lock (s_parametersLock) {
                    if (s_parametersDallalioController == null) {
                        PmxParameterValueProvider instanceOfParameterValueProvider = new PmxParameterValueProvider(Connection);
                        s_parametersDallalioController = instanceOfParameterValueProvider.GetParameterValuesAsDictionary("IPMXASN", true, true, true, true);
                    }
                }
            }
            return s_parametersDallalioController;
        }

        public string Config_BatchAttributeMappingCode() {
            const string COLUMN_IDENTIFIER = "REVISION_NUMBER";
            // Reads the REVISION_NUMBER column of parameter SHM-BAMC from the cached parameters.
            // It is the same code that DallalioController.IDs exposes as an extension parameter.
            return PmxParameterValueProvider.GetParameterValue<string>(GetParametersDallalioController(), "SHM-BAMC", COLUMN_IDENTIFIER);
        }
    }
}
