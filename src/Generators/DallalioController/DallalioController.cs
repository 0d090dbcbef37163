/*
 * A data provider that carries the extension code SHMRCTRL and the batch attribute mapping code
 * built from it, and can run on a connection the caller supplies.
 */
using Fensanix.Foundation.Diagnostics;
using System.Reflection;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Sbo.Logex.Dallalio.Providers;
using Fensanix.Foundation.Data.Sbo.BusinessObjects;
using Fensanix.Foundation.Data.Sbo.Providers;

namespace Fensanix.Sbo.Logex.Dallalio.Generators.DallalioController {
    public class DallalioController : SboProvider, IDallalioController {

        private static readonly ILog s_log = LogProvider.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public static class IDs {
            public const string ExtCode = "SHMRCTRL";

            /// <summary>
            /// Built at compile time from ExtCode, so it reads "SHMRCTRL.SHM-BAMC" and follows any
            /// change to ExtCode.
            /// </summary>
            public const string EXTPARAMBATCHATTRIBUTEMAPPINGCODE = DallalioController.IDs.ExtCode + ".SHM-BAMC";
        }

        public DallalioController() : base() {
        }

        /// <summary>
        /// Sets the inherited Connection after the base constructor runs, so this provider uses the
        /// caller's open connection.
        /// </summary>
        public DallalioController(PmxDbConnection conn) : base() {
            Connection = conn;
        }
    }
}
