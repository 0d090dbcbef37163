/*
 * Console tool that registers a shipment-receipt extension and one of its parameters in the
 * company database, with both writes in a single transaction. Main sets up logging and calls
 * Execute, and it logs any exception instead of letting it escape. Execute first opens and closes
 * one connection as a check, then opens a second connection and passes it to the two upsert
 * helpers in order. Each AddUpdate helper looks a record up by code, creates it when absent,
 * overwrites its fields, adds or updates it, and disposes it in a finally block.
 */
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Data.Sbo.BusinessObjects;
using Fensanix.Foundation.Data.Sbo.Providers;
using Fensanix.Foundation.Data.Sbo.Utilities;
using Fensanix.Foundation.Diagnostics;
using Fensanix.Foundation.Reflection;
using Fensanix.Foundation.Resources;
using Fensanix.Sbo.Logex.Dallalio;
using Fensanix.Sbo.Logex.Dallalio.Extensions.Interfacing;
using Fensanix.Sbo.Logex.Data.BusinessObjects;
using Fensanix.Sbo.Logex.Data.Providers;
using System;
using System.Reflection;
using System.Transactions;

namespace AddUpdateScript
{
    /// <summary>
    /// One-off setup tool that registers the Dallalio advance shipping notice extension and its
    /// parameter in the company database.
    /// </summary>
    class Program
    {
        // The setting DALLALIO_CONNECTION_STRING, else the database that stubs/db.sh starts on
        // this machine.
        private static string CONNECTION_STRING = Environment.GetEnvironmentVariable("DALLALIO_CONNECTION_STRING") ??
            @"Server=localhost;CompanyDB=DEMO_PMX_debug;ExtraDb=PMX_DEMO_PMX_debug;UseTrusted=False;DbUserName=sa;DbPassword=dallalio;UserName=manager;Password=<user-password>;Pooling=True;MinPoolSize=2;MaxPoolSize=10;ServerType=MSSQL2014;DBCultureInfo=en-US;LicenseServer=localhost:30000";

        /// <summary>
        /// Logger for the Program type, found through reflection; the SQL script helpers also write
        /// through it.
        /// </summary>
        private static readonly ILog s_log = LogProvider.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        static void Main(string[] args)
        {
            try
            {
                // Only warnings and errors reach the console from the logger; the
                // Console.WriteLine progress lines still print.
                LogProvider.SetConsoleAppender("WARN");
                Execute();
            }
            catch (Exception ex)
            {
                // Failures from Execute end here, so the process still returns normally after
                // logging them.
                s_log.Error("", ex);
            }
            // Pauses only under a debugger, so the console window stays open to read the output.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                Console.WriteLine("Press <Enter>");
                Console.ReadLine();
            }
        }

        private static void Execute()
        {
            // If an exception leaves this block before Complete, disposing the scope rolls back
            // the work of any connection enlisted in it.
            using (TransactionScope transaction = PmxDbConnection.GetNewTransactionScope())
            {
                // This connection is opened and closed at once, so a bad connection string or
                // login fails before any record is written.
                using (SboConnection con = new SboConnection(CONNECTION_STRING))
                {
                    con.Open();
                    Console.WriteLine("Connection is open to database");
                }
                using (PmxDbConnectionSql conMe = new PmxDbConnectionSql(CONNECTION_STRING, true))
                {
                    conMe.Open();
                    Console.WriteLine("Connection is open to database");

                    Console.WriteLine("Extensions");
                    // Extensions
                    AddUpdateExtension(
                        "SHMRCTRL",
                        "IPmxAdvanceShippingNoticeInterface - Dallalio",
                        typeof(PmxAdvanceShippingNoticeInterfaceDallalio),
                        "IPMXASN",
                        conMe);
                    // The parameter points at the extension through its code "SHMRCTRL", so the
                    // extension is upserted first; the parameter code joins the extension code and
                    // the general parameter code, "SHMRCTRL" + "." + "SHM-BAMC".
                    AddUpdateExtensionParameter(
                        "SHMRCTRL.SHM-BAMC",
                        "Batch attribute mapping code",
                        "SHMRCTRL",
                        "CONVSTR", "REVISION_NUMBER",
                        "SHM-BAMC",
                        0,
                        conMe);
                }

                // Reached only when both upserts succeed; the scope commits when it is disposed
                // after this.
                transaction.Complete();
            }

            Console.WriteLine("Done ...");
        }


        /// <summary>
        /// Upsert by code: GetBO returns null for an unknown code, and then a new object gets the
        /// code and is added; otherwise the loaded object is updated. Name, extension type and Type
        /// are overwritten in both cases, so a rerun with the same arguments gives the same record.
        /// </summary>
        private static void AddUpdateExtension(string code, string name, Type type, string extensionTypeCode,
            PmxDbConnectionSql conn)
        {
            PmxExtensionProvider provider = new PmxExtensionProvider(conn);
            PmxExtension bo = null;
            try
            {
                //Update
                bool isAdd = false;
                bo = provider.GetBO(code);
                if (bo == null)
                {
                    isAdd = true;
                    bo = provider.GetNewBO();
                    bo.Code = code;
                }
                bo.Name = name;
                bo.ExtensionTypeCode = extensionTypeCode;
                // Stored as a type-and-assembly name string, so moving or renaming the class means
                // running this again.
                bo.Type = ReflectionHelper.GetTypeAndAssemblyName(type);

                if (isAdd)
                    provider.AddBO(bo);
                else
                    provider.UpdateBO(bo);
            }
            finally
            {
                if (bo != null)
                    bo.Dispose();
            }
        }

        /// <summary>
        /// Same upsert as the overload above, for an argument typed as PmxDbConnection.
        /// </summary>
        private static void AddUpdateExtension(string code, string name, Type type, string extensionTypeCode,
            PmxDbConnection conn)
        {
            PmxExtensionProvider provider = new PmxExtensionProvider(conn);
            PmxExtension bo = null;
            try
            {
                //Update
                bool isAdd = false;
                bo = provider.GetBO(code);
                if (bo == null)
                {
                    isAdd = true;
                    bo = provider.GetNewBO();
                    bo.Code = code;
                }
                bo.Name = name;
                bo.ExtensionTypeCode = extensionTypeCode;
                bo.Type = ReflectionHelper.GetTypeAndAssemblyName(type);

                if (isAdd)
                    provider.AddBO(bo);
                else
                    provider.UpdateBO(bo);
            }
            finally
            {
                if (bo != null)
                    bo.Dispose();
            }
        }

        /// <summary>
        /// Same upsert pattern for an extension type, which records the interface an extension must
        /// implement as a type-and-assembly name string.
        /// </summary>
        public static void AddUpdateExtensionType(string code, string name, Type interfaceType, PmxDbConnection conn)
        {
            PmxExtensionTypeProvider provider = new PmxExtensionTypeProvider(conn);
            PmxExtensionType bo = null;
            try
            {
                //Update/Add module data
                bool isAdd = false;
                bo = provider.GetBO(code);
                if (bo == null)
                {
                    isAdd = true;
                    bo = provider.GetNewBO();
                    bo.Code = code;
                }
                bo.Name = name;
                bo.InterfaceType = ReflectionHelper.GetTypeAndAssemblyName(interfaceType);

                if (isAdd)
                    provider.AddBO(bo);
                else
                    provider.UpdateBO(bo);
            }
            finally
            {
                if (bo != null)
                    bo.Dispose();
            }
        }


        /// <summary>
        /// Every field is overwritten on update too, so a changed default value or sequence in the
        /// database is reset to the arguments.
        /// </summary>
        public static void AddUpdateExtensionParameter(string code, string name, string extensionCode, string convertorCode, string defaultValue, string generalParameterCode, int sequence, PmxDbConnection conn)
        {
            PmxExtensionParameterProvider provider = new PmxExtensionParameterProvider(conn);
            PmxExtensionParameter bo = null;
            try
            {
                //Update/Add module data
                bool isAdd = false;
                bo = provider.GetBO(code);
                if (bo == null)
                {
                    isAdd = true;
                    bo = provider.GetNewBO();
                    bo.Code = code;
                }
                bo.Name = name;
                bo.ExtensionCode = extensionCode;
                bo.ConvertorCode = convertorCode;
                bo.GeneralParameterCode = generalParameterCode;
                bo.DefaultValue = defaultValue;
                bo.Sequence = sequence;

                if (isAdd)
                    provider.AddBO(bo);
                else
                    provider.UpdateBO(bo);
            }
            finally
            {
                if (bo != null)
                    bo.Dispose();
            }
        }

        /// <summary>
        /// ExtensionCode is set only when adding, and only for a non-empty default. When a property
        /// already exists, its chosen extension is kept: passing "X" for an existing code leaves
        /// ExtensionCode as it is.
        /// </summary>
        public static void AddUpdateProperty(string code, string name, string extensionTypeCode, string defaultNewExtensionCode, PmxDbConnection conn)
        {
            PmxPropertyProvider provider = new PmxPropertyProvider(conn);
            PmxProperty bo = null;
            try
            {
                //Update/Add module data
                bool isAdd = false;
                bo = provider.GetBO(code);
                if (bo == null)
                {
                    isAdd = true;
                    bo = provider.GetNewBO();
                    bo.Code = code;
                }
                bo.Name = name;
                bo.ExtensionTypeCode = extensionTypeCode;
                if (isAdd)
                {
                    if(!string.IsNullOrEmpty(defaultNewExtensionCode))
                        bo.ExtensionCode = defaultNewExtensionCode;
                    provider.AddBO(bo);
                }
                else
                    provider.UpdateBO(bo);
            }
            finally
            {
                if (bo != null)
                    bo.Dispose();
            }
        }

        /// <summary>
        /// Three cases by workflow name: none exists, so a new script is added under that name; one
        /// exists with object type "PMX_WFSC", so it is loaded by its internal key; any other type
        /// leaves bo null and nothing is changed.
        /// </summary>
        private static void AddUpdateWorkflowScript(string executionType, string name, string sourceFilePath,
            PmxDbConnectionSql sqlConn)
        {
            PmxWorkflow existingWorkflow = new PmxWorkflowProvider(sqlConn).GetWorkflowByName(name);
            PmxWorkflowScriptProvider wfsc = new PmxWorkflowScriptProvider(sqlConn);
            PmxWorkflowScript bo = null;

            if (existingWorkflow == null)
            {
                bo = wfsc.GetNewBO();
                bo.Name = name;
                wfsc.AddBO(bo);
            }
            else if (existingWorkflow.ObjType == "PMX_WFSC")
                bo = wfsc.GetBO(existingWorkflow.InternalKey);

            if (bo != null)
            {
                bo.ExecutionType = executionType;
                // ExecutionType is assigned before this call so the new value goes in with the
                // source read from the file.
                wfsc.UpdateSourceFromFileAndCompile(bo, sourceFilePath, sqlConn);
            }
        }

        private static void RunTableSqlScript(string tableScript, PmxDbConnection conn)
        {
            // The resource is looked up in the assembly that holds SboCommands, under the
            // Scripts.Tables prefix followed by tableScript; for example, "X.sql" becomes the
            // resource ending in "Scripts.Tables.X.sql".
            string sqlContent = ResourceHelper.ReadResourceContentAsString(Assembly.GetAssembly(typeof(SboCommands)), $"Fensanix.Sbo.Logex.Dallalio.Scripts.Tables.{tableScript}");

            SboRecordsetHelper.RunSqlScript(s_log, sqlContent, conn);
        }

        private static void AddUpdateUserFieldsNotInTransaction(SboConnection conn, params Type[] types)
        {
            SboUserFieldMDProvider provider = new SboUserFieldMDProvider(conn);

            try
            {
                // Adds or updates the user fields of all the given types through the provider; any
                // exception goes on to the caller unchanged.
                provider.AddUpdateUserFields(types);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static void RunStoredProcedureSqlScript(string spScript, PmxDbConnection conn)
        {
            // Same lookup as RunTableSqlScript, under the Scripts.StoredProcedures prefix.
            string sqlContent = ResourceHelper.ReadResourceContentAsString(Assembly.GetAssembly(typeof(SboCommands)), $"Fensanix.Sbo.Logex.Dallalio.Scripts.StoredProcedures.{spScript}");

            SboRecordsetHelper.RunSqlScript(s_log, sqlContent, conn);
        }
    }
}
