/*
 * Builds SQL query text for purchase orders, their lines with any linked PMX_ASND rows, and
 * logistic unit and stock lookups. Every table and column name goes through SqlCommandHelper
 * escaping. Every value goes through FormatAndEscapeColumnValue with the caller's culture rather
 * than being joined in raw. Each method only returns the string; none of them runs it.
 */
using System.Collections.ObjectModel;
using System.Text;
using Fensanix.Foundation.Data.SqlClient;

namespace Fensanix.Sbo.Logex.Dallalio
{
    /// <summary>
    /// Static class for SQL commands.
    /// </summary>
    public static class SboCommands
    {
        /// <summary>
        /// Maps document numbers to document entries in OPOR. The query returns one row per
        /// matching order, with both columns, so the caller can pair each number with its entry.
        /// </summary>
        internal static string GetPurchaseOrderDocEntryFromDocNum(string[] docNums, System.Globalization.CultureInfo cultureInfo)
        {
            StringBuilder query = new StringBuilder();
            query.AppendFormat("SELECT {0}, {1} ", SqlCommandHelper.EscapeTableColumnName("OPOR", "DocNum"), SqlCommandHelper.EscapeTableColumnName("OPOR", "DocEntry"));
            query.AppendFormat("\n\r FROM {0} ", SqlCommandHelper.EscapeTableName("OPOR"));
            query.AppendFormat("\n\r WHERE {0} IN ( ", SqlCommandHelper.EscapeTableColumnName("OPOR", "DocNum"));
            // Puts a separator after every value but the last, so two numbers give two escaped
            // values joined by one ", ".
            for (int i = 0; i < docNums.Length; i++) {
                query.Append(SqlCommandHelper.FormatAndEscapeColumnValue(docNums[i], cultureInfo));
                if (i != docNums.Length - 1)
                {
                    query.Append(", ");
                }
            }
            query.Append(")");
            return query.ToString();
        }

        /// <summary>
        /// Returns the purchase order lines of the given document entries, with UF1 taken from the
        /// matching PMX_ASND row.
        /// </summary>
        internal static string GetPurchaseOrderLinesOnDocumentLineRefs(Collection<int> docEntries, System.Globalization.CultureInfo cultureInfo)
        {
            StringBuilder query = new StringBuilder();
            query.AppendFormat("SELECT {0}, {1}, {2}, {3}, {4}, {5}", SqlCommandHelper.EscapeTableColumnName("POR1", "DocEntry"), SqlCommandHelper.EscapeTableColumnName("POR1", "LineNum"), SqlCommandHelper.EscapeTableColumnName("POR1", "ItemCode"), SqlCommandHelper.EscapeTableColumnName("POR1", "Quantity"), SqlCommandHelper.EscapeTableColumnName("POR1", "NumPerMsr"), SqlCommandHelper.EscapeTableColumnName("PMX_ASND", "UF1"));
            query.AppendFormat(" FROM {0} ", SqlCommandHelper.EscapeTableName("POR1"));
            // A LEFT JOIN keeps lines that have no PMX_ASND row, and UF1 is then null. A match
            // needs the entry, line number and object type all to be equal.
            query.AppendFormat("LEFT JOIN {0} ON {1} = {2} AND {3} = {4} AND {5} = {6}",
                SqlCommandHelper.EscapeTableName("PMX_ASND"),
                SqlCommandHelper.EscapeTableColumnName("POR1", "DocEntry"), SqlCommandHelper.EscapeTableColumnName("PMX_ASND", "BaseEntry"),
                SqlCommandHelper.EscapeTableColumnName("POR1", "LineNum"), SqlCommandHelper.EscapeTableColumnName("PMX_ASND", "BaseLine"),
                SqlCommandHelper.EscapeTableColumnName("POR1", "ObjType"), SqlCommandHelper.EscapeTableColumnName("PMX_ASND", "BaseType"));
            query.AppendFormat("WHERE {0} IN (", SqlCommandHelper.EscapeTableColumnName("POR1", "DocEntry"));
            // A Collection enumerated with foreach gives no position, so this counter finds the
            // last entry to leave its comma out.
            int index = 0;
            foreach (int docEntry in docEntries)
            {
                query.Append(SqlCommandHelper.FormatAndEscapeColumnValue(docEntry, cultureInfo));
                if (index != docEntries.Count - 1)
                {
                    query.Append(", ");
                }
                index++;
            }
            query.Append(" )");
            return query.ToString();
        }

        /// <summary>
        /// Selects the InternalKey of every PMX_LUID row whose SupplierLogisticUnitID equals the
        /// given text, escaped as a value.
        /// </summary>
        internal static string GetLUIDonSupplierLogisticUnitID(string supplierLogisticUnitID, System.Globalization.CultureInfo cultureInfo)
        {
            StringBuilder query = new StringBuilder();
            query.AppendFormat("SELECT {0}", SqlCommandHelper.EscapeTableColumnName("PMX_LUID", "InternalKey"));
            query.AppendFormat("\n\r FROM {0} ", SqlCommandHelper.EscapeTableName("PMX_LUID"));
            query.AppendFormat("\n\r WHERE {0} = {1} ", SqlCommandHelper.EscapeTableColumnName("PMX_LUID", "SupplierLogisticUnitID"), SqlCommandHelper.FormatAndEscapeColumnValue(supplierLogisticUnitID, cultureInfo));
            return query.ToString();
        }

        /// <summary>
        /// Returns one InternalKey per PMX_INVT row on the given logistic unit. The query has no
        /// aggregate, so the count is the number of rows it returns.
        /// </summary>
        internal static string GetCountStockOnLuid(int luid, System.Globalization.CultureInfo cultureInfo)
        {
            StringBuilder query = new StringBuilder();
            query.AppendFormat("SELECT {0}", SqlCommandHelper.EscapeTableColumnName("PMX_INVT", "InternalKey"));
            query.AppendFormat("\n\r FROM {0} ", SqlCommandHelper.EscapeTableName("PMX_INVT"));
            query.AppendFormat("\n\r WHERE {0} = {1} ", SqlCommandHelper.EscapeTableColumnName("PMX_INVT", "LogUnitIdentKey"), SqlCommandHelper.FormatAndEscapeColumnValue(luid, cultureInfo));
            return query.ToString();
        }
    }
}
