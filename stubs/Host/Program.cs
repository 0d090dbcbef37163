// Stand-in for the warehouse framework's service that calls the advance shipping notice import:
// it loads the extension registered under SHMRCTRL and feeds it every file of a folder.
using System;
using System.IO;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Data.Sbo.DataObjects;
using Fensanix.Foundation.Data.Sbo.Providers;
using Fensanix.Sbo.Logex.Data.Extensions.Interfacing;

namespace AsnImportHost
{
    public static class Program
    {
        /// <summary>
        /// The setting that AddUpdateScript reads, with the same fallback: the database that
        /// stubs/db.sh starts on this machine.
        /// </summary>
        public static string ConnectionString =>
            Environment.GetEnvironmentVariable("DALLALIO_CONNECTION_STRING") ??
            "Server=localhost;CompanyDB=DEMO_PMX_debug;DbUserName=sa;DbPassword=dallalio;DBCultureInfo=en-US";

        public static void Main(string[] args) => Run(args[0], Console.Out);

        /// <summary>
        /// Prints the notice lines that each file of the folder booked, or why it booked none.
        /// </summary>
        public static void Run(string folder, TextWriter output)
        {
            PmxDbConnectionMgr.GI.ConnectionString = ConnectionString;
            using (PmxDbConnection conn = new PmxDbConnectionSql(ConnectionString, true))
            {
                conn.Open();
                string type = new PmxExtensionProvider(conn).GetBO("SHMRCTRL").Type;
                IPmxAdvanceShippingNoticeInterface import = (IPmxAdvanceShippingNoticeInterface)Activator.CreateInstance(Type.GetType(type, true));
                foreach (string file in import.GetFiles(folder))
                {
                    try
                    {
                        foreach (DocumentRef written in import.ImportAdvanceShippingNotice(file, conn))
                            output.WriteLine($"{Path.GetFileName(file)}: {written.TableName} {written.Key}");
                    }
                    catch (Exception ex)
                    {
                        output.WriteLine($"{Path.GetFileName(file)}: {ex.Message}");
                    }
                }
            }
        }
    }
}
