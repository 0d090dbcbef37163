// Stand-in for the warehouse framework's foundation library (the host that loads this extension):
// only the members that the extension and AddUpdateScript call.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository;

namespace Fensanix.Foundation
{
    public class FensanixException : Exception
    {
        public FensanixException(string message) : base(message) { }
    }
}

namespace Fensanix.Foundation.Data
{
    public static class Convertor
    {
        public static int ConvertToInt32(string value) => int.Parse(value, CultureInfo.InvariantCulture);
        public static double ConvertToDouble(string value, NumberFormatInfo format) => double.Parse(value, format);
        public static double ConvertToDouble(object value) => Convert.ToDouble(value, CultureInfo.InvariantCulture);
        public static double? ConvertToDoubleNullable(object value) => value == null || value is DBNull ? null : ConvertToDouble(value);
    }
}

namespace Fensanix.Foundation.Data.SqlClient
{
    /// <summary>
    /// Builds SQL text for the company database (PostgreSQL here): names are double-quoted, so
    /// their mixed case is kept.
    /// </summary>
    public static class SqlCommandHelper
    {
        public static string EscapeTableName(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
        public static string EscapeTableColumnName(string table, string column) => EscapeTableName(table) + "." + EscapeTableName(column);
        public static string FormatAndEscapeColumnValue(object value, CultureInfo cultureInfo) =>
            value is string text ? "'" + text.Replace("'", "''") + "'" : Convert.ToString(value, cultureInfo);
    }
}

namespace Fensanix.Foundation.Data.Sbo.DataObjects
{
    /// <summary>
    /// A written row: its table and key.
    /// </summary>
    public class DocumentRef
    {
        public DocumentRef(string tableName, int key)
        {
            TableName = tableName;
            Key = key;
        }

        public string TableName { get; }
        public int Key { get; }
    }
}

namespace Fensanix.Foundation.Diagnostics
{
    public interface ILog : log4net.ILog { }

    internal class Log : LogImpl, ILog
    {
        public Log(ILogger logger) : base(logger) { }
    }

    public static class LogProvider
    {
        public static ILog GetLogger(Type type) => new Log(LogManager.GetLogger(type).Logger);

        /// <summary>
        /// Sends the messages of the given level ("WARN", "ERROR", ...) and above to the console.
        /// </summary>
        public static void SetConsoleAppender(string level)
        {
            ILoggerRepository repository = LogManager.GetRepository(typeof(LogProvider).Assembly);
            ConsoleAppender appender = new ConsoleAppender
            {
                Layout = new PatternLayout("%level %logger - %message%newline%exception"),
                Threshold = repository.LevelMap[level]
            };
            appender.ActivateOptions();
            BasicConfigurator.Configure(repository, appender);
        }
    }
}

namespace Fensanix.Foundation.Reflection
{
    public static class ReflectionHelper
    {
        public static string GetTypeAndAssemblyName(Type type) => type.FullName + ", " + type.Assembly.GetName().Name;
    }
}

namespace Fensanix.Foundation.Resources
{
    public static class ResourceHelper
    {
        public static string ReadResourceContentAsString(Assembly assembly, string name)
        {
            using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream(name)))
                return reader.ReadToEnd();
        }
    }
}
