/*
 * Gives the tests one shared company database: Reset rebuilds it from the stubs' scripts and
 * returns the open connection, Rows reads a query into a DataTable, and RunAddUpdateScript runs
 * that tool in its own process. Parallel test runs are off, so no two tests reset this database at
 * once.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Data.Sbo.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dallalio.Tests
{
    /// <summary>
    /// The database that stubs/db.sh starts, set back to the schema and demo data of stubs/.
    /// </summary>
    internal static class Database
    {
        /// <summary>
        /// Five levels up from a bin/&lt;configuration&gt;/&lt;framework&gt;/ output under
        /// tests/Dallalio.Tests is the repository root.
        /// </summary>
        public static readonly string Stubs = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs");

        public static PmxDbConnection Reset()
        {
            PmxDbConnection conn = new PmxDbConnectionSql(AsnImportHost.Program.ConnectionString, true);
            conn.Open();
            // The schema text comes first, so the demo rows go into the rebuilt tables; the caller
            // must dispose the returned connection.
            SboRecordsetHelper.RunSqlScript(null, File.ReadAllText(Path.Combine(Stubs, "schema.sql")) + File.ReadAllText(Path.Combine(Stubs, "demo/demo.sql")), conn);
            return conn;
        }

        public static DataTable Rows(PmxDbConnection conn, string query) =>
            SboRecordsetHelper.ConvertRecordsetToDataSet(null, SboRecordsetHelper.RunQuery(null, query, conn)).Tables[0];

        /// <summary>
        /// Starts AddUpdateScript as its user does and returns what it printed.
        /// </summary>
        public static string RunAddUpdateScript()
        {
            using (Process process = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "AddUpdateScript.dll")) { RedirectStandardOutput = true }))
            {
                // Reading to the end before waiting keeps a full output pipe from stalling the
                // child.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
