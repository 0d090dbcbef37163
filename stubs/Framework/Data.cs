// Stand-in for the warehouse framework's data layer (the host that loads this extension): the
// company database is PostgreSQL, reached through Npgsql. Only the members that the extension and
// AddUpdateScript call.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Transactions;
using Fensanix.Foundation.Data.Sbo.BusinessObjects;
using Fensanix.Foundation.Data.SqlClient;
using Fensanix.Foundation.Diagnostics;
using Npgsql;
using IsolationLevel = System.Transactions.IsolationLevel;

namespace Fensanix.Foundation.Data.Sbo
{
    /// <summary>
    /// A connection to the company database. Of the connection string it reads Server, CompanyDB,
    /// DbUserName, DbPassword and DBCultureInfo.
    /// </summary>
    public class PmxDbConnection : IDisposable
    {
        private readonly NpgsqlConnection m_connection;

        public PmxDbConnection(string connectionString)
        {
            DbConnectionStringBuilder settings = new DbConnectionStringBuilder { ConnectionString = connectionString };
            string Setting(string key) => settings.TryGetValue(key, out object value) ? (string)value : null;
            m_connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder
            {
                Host = Setting("Server"),
                Database = Setting("CompanyDB"),
                Username = Setting("DbUserName"),
                Password = Setting("DbPassword")
            }.ConnectionString);
            DbCultureInfo = CultureInfo.GetCultureInfo(Setting("DBCultureInfo") ?? "");
        }

        public CultureInfo DbCultureInfo { get; }

        public static TransactionScope GetNewTransactionScope() =>
            new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted });

        public void Open() => m_connection.Open();

        public void Dispose() => m_connection.Dispose();

        /// <summary>
        /// Runs the SQL with the values as its parameters $1, $2, ... and reads all rows at once.
        /// </summary>
        internal DataTable Query(string sql, params object[] values)
        {
            using (DbDataReader reader = Command(sql, values).ExecuteReader())
            {
                DataTable table = new DataTable();
                for (int i = 0; i < reader.FieldCount; i++)
                    table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                object[] row = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(row);
                    table.Rows.Add(row);
                }
                return table;
            }
        }

        internal object Scalar(string sql, params object[] values)
        {
            DataTable table = Query(sql, values);
            return table.Rows.Count == 0 ? null : table.Rows[0][0];
        }

        internal int Execute(string sql, params object[] values) => Command(sql, values).ExecuteNonQuery();

        private NpgsqlCommand Command(string sql, object[] values)
        {
            // Joins the ambient transaction also when the connection was opened before its scope.
            if (Transaction.Current != null)
                m_connection.EnlistTransaction(Transaction.Current);
            NpgsqlCommand command = new NpgsqlCommand(sql, m_connection);
            foreach (object value in values)
                command.Parameters.AddWithValue(value ?? DBNull.Value);
            return command;
        }
    }

    /// <summary>
    /// The framework's flag has no effect on this stand-in.
    /// </summary>
    public class PmxDbConnectionSql : PmxDbConnection
    {
        public PmxDbConnectionSql(string connectionString, bool flag) : base(connectionString) { }
    }

    /// <summary>
    /// The ERP's own connection; here one more connection to the company database.
    /// </summary>
    public class SboConnection : PmxDbConnection
    {
        public SboConnection(string connectionString) : base(connectionString) { }
    }

    public enum PmxDbConnectionType
    {
        Normal
    }

    /// <summary>
    /// Hands out new open connections to the database that the host set.
    /// </summary>
    public class PmxDbConnectionMgr
    {
        public static PmxDbConnectionMgr GI { get; } = new PmxDbConnectionMgr();

        public string ConnectionString { get; set; }

        public PmxDbConnection GetOpenDbConnection(PmxDbConnectionType type)
        {
            PmxDbConnection connection = new PmxDbConnection(ConnectionString);
            connection.Open();
            return connection;
        }
    }

    public interface ISboRecordset : IDisposable
    {
        int RecordCount { get; }
        bool EoF { get; }
        void MoveNext();
        T GetTypedValue<T>(string column);
    }

    internal class SboRecordset : ISboRecordset
    {
        private int m_position;

        public SboRecordset(DataTable table)
        {
            Table = table;
        }

        public DataTable Table { get; }
        public int RecordCount => Table.Rows.Count;
        public bool EoF => m_position >= Table.Rows.Count;

        public void MoveNext() => m_position++;

        public T GetTypedValue<T>(string column)
        {
            object value = Table.Rows[m_position][column];
            return value is DBNull ? default : (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
        }

        public void Dispose() => Table.Dispose();
    }
}

namespace Fensanix.Foundation.Data.Sbo.Utilities
{
    public static class SboRecordsetHelper
    {
        public static ISboRecordset RunQuery(ILog log, string query, PmxDbConnection conn) => new SboRecordset(conn.Query(query));

        public static DataSet ConvertRecordsetToDataSet(ILog log, ISboRecordset recordset)
        {
            DataSet dataSet = new DataSet();
            dataSet.Tables.Add(((SboRecordset)recordset).Table.Copy());
            return dataSet;
        }

        public static void RunSqlScript(ILog log, string script, PmxDbConnection conn) => conn.Execute(script);
    }
}

namespace Fensanix.Foundation.Data.Sbo.BusinessObjects
{
    /// <summary>
    /// A row of a table: each public property is the column of the same name.
    /// </summary>
    public abstract class PmxBusinessObject : IDisposable
    {
        public void Dispose() { }
    }

    public class PmxExtension : PmxBusinessObject
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string ExtensionTypeCode { get; set; }
        public string Type { get; set; }
    }

    public class PmxExtensionParameter : PmxBusinessObject
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string ExtensionCode { get; set; }
        public string ConvertorCode { get; set; }
        public string GeneralParameterCode { get; set; }
        public string DefaultValue { get; set; }
        public int Sequence { get; set; }
    }

    public class PmxExtensionType : PmxBusinessObject
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string InterfaceType { get; set; }
    }

    public class PmxProperty : PmxBusinessObject
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string ExtensionTypeCode { get; set; }
        public string ExtensionCode { get; set; }
    }

    public class PmxParameterValue
    {
        public string Value { get; set; }
    }
}

namespace Fensanix.Foundation.Data.Sbo.Providers
{
    public class SboProvider
    {
        public PmxDbConnection Connection { get; set; }
    }

    /// <summary>
    /// Reads and writes the business objects of one table by their key column.
    /// </summary>
    public abstract class PmxBOProvider<T> : SboProvider where T : PmxBusinessObject, new()
    {
        private static readonly PropertyInfo[] s_properties = typeof(T).GetProperties();
        private static readonly string s_columns = string.Join(", ", s_properties.Select(p => SqlCommandHelper.EscapeTableName(p.Name)));
        private static readonly string s_parameters = string.Join(", ", s_properties.Select((p, i) => "$" + (i + 1)));
        private readonly string m_table;
        private readonly string m_key;

        protected PmxBOProvider(PmxDbConnection conn, string table, string key)
        {
            Connection = conn;
            m_table = SqlCommandHelper.EscapeTableName(table);
            m_key = key;
        }

        public T GetNewBO() => new T();

        /// <summary>
        /// Null when no row has this key.
        /// </summary>
        public T GetBO(object key)
        {
            DataRow row = Connection.Query($"SELECT {s_columns} FROM {m_table} WHERE {SqlCommandHelper.EscapeTableName(m_key)} = $1", key).Rows.Cast<DataRow>().FirstOrDefault();
            if (row == null)
                return null;
            T bo = new T();
            foreach (PropertyInfo property in s_properties)
                property.SetValue(bo, row[property.Name] is DBNull ? null : row[property.Name]);
            return bo;
        }

        /// <summary>
        /// Returns the key of the new row.
        /// </summary>
        public object AddBO(T bo) =>
            Connection.Scalar($"INSERT INTO {m_table} ({s_columns}) VALUES ({s_parameters}) RETURNING {SqlCommandHelper.EscapeTableName(m_key)}", Values(bo));

        public void UpdateBO(T bo) =>
            Connection.Execute($"UPDATE {m_table} SET ({s_columns}) = ROW({s_parameters}) WHERE {SqlCommandHelper.EscapeTableName(m_key)} = ${s_properties.Length + 1}",
                Values(bo).Append(typeof(T).GetProperty(m_key).GetValue(bo)).ToArray());

        private static object[] Values(T bo) => s_properties.Select(p => p.GetValue(bo)).ToArray();
    }

    public class PmxExtensionProvider : PmxBOProvider<PmxExtension>
    {
        public PmxExtensionProvider(PmxDbConnection conn) : base(conn, "PMX_EXTN", "Code") { }
    }

    public class PmxExtensionParameterProvider : PmxBOProvider<PmxExtensionParameter>
    {
        public PmxExtensionParameterProvider(PmxDbConnection conn) : base(conn, "PMX_EXPA", "Code") { }
    }

    public class PmxExtensionTypeProvider : PmxBOProvider<PmxExtensionType>
    {
        public PmxExtensionTypeProvider(PmxDbConnection conn) : base(conn, "PMX_EXTY", "Code") { }
    }

    public class PmxPropertyProvider : PmxBOProvider<PmxProperty>
    {
        public PmxPropertyProvider(PmxDbConnection conn) : base(conn, "PMX_PROP", "Code") { }
    }

    public class PmxParameterValueProvider : SboProvider
    {
        public PmxParameterValueProvider(PmxDbConnection conn)
        {
            Connection = conn;
        }

        /// <summary>
        /// The parameter values of the extensions of this extension type, keyed by general
        /// parameter code; a registered parameter's value is its default value. The framework's
        /// four switches have no effect on this stand-in.
        /// </summary>
        public Dictionary<string, PmxParameterValue> GetParameterValuesAsDictionary(string extensionTypeCode, params bool[] switches)
        {
            Dictionary<string, PmxParameterValue> values = new Dictionary<string, PmxParameterValue>();
            foreach (DataRow row in Connection.Query("SELECT p.\"GeneralParameterCode\", p.\"DefaultValue\" FROM \"PMX_EXPA\" p JOIN \"PMX_EXTN\" e ON e.\"Code\" = p.\"ExtensionCode\" WHERE e.\"ExtensionTypeCode\" = $1", extensionTypeCode).Rows)
                values[(string)row[0]] = new PmxParameterValue { Value = row[1] as string };
            return values;
        }

        /// <summary>
        /// The value of the code as T, or defaultValue when the code is absent.
        /// </summary>
        public static T GetParameterValue<T>(Dictionary<string, PmxParameterValue> values, string code, T defaultValue) =>
            values.TryGetValue(code, out PmxParameterValue value) ? (T)Convert.ChangeType(value.Value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
    }

    /// <summary>
    /// The ERP's user field metadata service is not rebuilt; only AddUpdateScript's unused helper
    /// names it.
    /// </summary>
    public class SboUserFieldMDProvider
    {
        public SboUserFieldMDProvider(SboConnection conn) { }

        public void AddUpdateUserFields(params Type[] types) => throw new NotSupportedException("User fields are not part of the framework stand-in.");
    }
}
