// Stand-in for the warehouse framework's logistics data library (the host that loads this
// extension): only the members that the extension and AddUpdateScript call, working on the
// PostgreSQL company database of stubs/schema.sql.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Transactions;
using Fensanix.Foundation;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Data.Sbo.BusinessObjects;
using Fensanix.Foundation.Data.Sbo.DataObjects;
using Fensanix.Foundation.Data.Sbo.Providers;
using Fensanix.Foundation.Data.SqlClient;
using Fensanix.Foundation.Diagnostics;
using Fensanix.Sbo.Logex.Data.BusinessObjects;
using Fensanix.Sbo.Logex.Data.DataObjects;

namespace Fensanix.Sbo.Logex.Data
{
    /// <summary>
    /// Each error logs its message and returns it.
    /// </summary>
    public static class FensanixErrors
    {
        public static string FileNotFound(ILog log, string filePath) =>
            Logged(log, $"File '{filePath}' does not exist.");

        public static string CannotProcessASNMessageForNotExistingDocEntries(ILog log, string filePath, int docEntry) =>
            Logged(log, $"Cannot process ASN message '{filePath}': document {docEntry} does not exist.");

        public static string CannotProcessASNMessageForNotExistingDocEntriesOrLineNums(ILog log, string filePath, int docEntry, int lineNum, string docType) =>
            Logged(log, $"Cannot process ASN message '{filePath}': document {docEntry} of type {docType} has no line {lineNum}.");

        public static string ItemNotFoundInDocument(ILog log, string itemCode, string docType, int docEntry, int lineNum) =>
            Logged(log, $"Item {itemCode} is not on line {lineNum} of document {docEntry} of type {docType}.");

        public static string CannotProcessASNMessagSupplierPalletNumberAlreadyHasStock(ILog log, string filePath, string supplierPalletNumber) =>
            Logged(log, $"Cannot process ASN message '{filePath}': supplier pallet {supplierPalletNumber} already has stock.");

        public static string ItemHasBatchnumberNoBatchnumberProvided(ILog log, string itemCode, string table) =>
            Logged(log, $"Item {itemCode} has batch numbers, but no batch number was provided for {table}.");

        public static string ItemHasNoBatchnumberBatchnumberProvided(ILog log, string itemCode, string table) =>
            Logged(log, $"Item {itemCode} has no batch numbers, but a batch number was provided for {table}.");

        public static string ItriShouldBeSetForItem(ILog log, string itemCode, string table) =>
            Logged(log, $"The batch of item {itemCode} should be set for {table}.");

        private static string Logged(ILog log, string message)
        {
            log.Error(message);
            return message;
        }
    }

    public static class SboCommands
    {
        /// <summary>
        /// Returns DocEntry, CardCode and CardName of the documents of the table with the given
        /// DocEntry values.
        /// </summary>
        public static string GetCardCodeAndNameDocEntries(Collection<int> docEntries, string table, CultureInfo cultureInfo) =>
            string.Format("SELECT {0}, {1}, {2} FROM {3} WHERE {0} IN ({4})",
                SqlCommandHelper.EscapeTableColumnName(table, "DocEntry"), SqlCommandHelper.EscapeTableColumnName(table, "CardCode"),
                SqlCommandHelper.EscapeTableColumnName(table, "CardName"), SqlCommandHelper.EscapeTableName(table),
                string.Join(", ", docEntries.Select(docEntry => SqlCommandHelper.FormatAndEscapeColumnValue(docEntry, cultureInfo))));
    }
}

namespace Fensanix.Sbo.Logex.Data.Extensions.Interfacing
{
    /// <summary>
    /// An advance shipping notice import, loaded by the host from its registered type.
    /// </summary>
    public interface IPmxAdvanceShippingNoticeInterface
    {
        string[] GetFiles(string inputPath);
        List<DocumentRef> ImportAdvanceShippingNotice(string filePath, PmxDbConnection conn);
    }
}

namespace Fensanix.Sbo.Logex.Data.BusinessObjects
{
    /// <summary>
    /// A notice line of PMX_ASND.
    /// </summary>
    public class PmxAdvanceShippingNotice : PmxBusinessObject
    {
        public int BaseEntry { get; set; }
        public string BaseType { get; set; }
        public int BaseLine { get; set; }
        public string CardCode { get; set; }
        public string CardName { get; set; }
        public string ItemCode { get; set; }
        public int? ItemTransactionalInfoKey { get; set; }
        public double InventoryQuantity { get; set; }
        public double QuantityPerUom { get; set; }
        public int? MasterLUID { get; set; }
        public string MasterSSCC { get; set; }
        public int? LUID { get; set; }
        public string SSCC { get; set; }
        public int GroupBy { get; set; }
    }

    public class PmxWorkflow
    {
        public string ObjType { get; set; }
        public int InternalKey { get; set; }
    }

    public class PmxWorkflowScript : PmxBusinessObject
    {
        public string Name { get; set; }
        public string ExecutionType { get; set; }
    }
}

namespace Fensanix.Sbo.Logex.Data.DataObjects
{
    public class PmxItemInfo
    {
        public bool HasBatchnumber { get; set; }
        public double NumberOfItemsPerPurchaseUnit { get; set; }
    }

    public class ItemTransactionalBatchAttributeInfo
    {
        public string ItemCode { get; set; }
        public string BatchAttributeCode { get; set; }
        public string AttributeValue { get; set; }
        public string ValueConvertor { get; set; }
        /// <summary>
        /// When set, an attribute that the batch already has gets the new value.
        /// </summary>
        public bool CheckForExisting { get; set; }
    }

    /// <summary>
    /// Moves Quantity of the item from the source logistic unit to the destination, which then
    /// has MasterLUID as its master.
    /// </summary>
    public class MoveItemInfo
    {
        public string ItemCode { get; set; }
        public int? SourceLogisticUnitIdentKey { get; set; }
        public double Quantity { get; set; }
        public int? MasterLUID { get; set; }
        public int DestinationLogisticUnitIdentKey { get; set; }
    }
}

namespace Fensanix.Sbo.Logex.Data.Providers
{
    public class PmxAdvanceShippingNoticeProvider : PmxBOProvider<PmxAdvanceShippingNotice>
    {
        public PmxAdvanceShippingNoticeProvider(PmxDbConnection conn) : base(conn, "PMX_ASND", "InternalKey") { }

        public int GetNextGroupById() => Convert.ToInt32(Connection.Scalar("SELECT COALESCE(MAX(\"GroupBy\"), 0) + 1 FROM \"PMX_ASND\""));
    }

    public class PmxItemAllConnectionsProvider : SboProvider
    {
        public PmxItemAllConnectionsProvider(PmxDbConnection conn)
        {
            Connection = conn;
        }

        /// <summary>
        /// The known items among the codes, by code.
        /// </summary>
        public Dictionary<string, PmxItemInfo> GetCachedItemInfoInDictionary(List<string> itemCodes) =>
            Connection.Query("SELECT \"ItemCode\", \"ManBtchNum\", \"NumInBuy\" FROM \"OITM\" WHERE \"ItemCode\" = ANY($1)", (object)itemCodes.ToArray()).Rows.Cast<DataRow>()
                .ToDictionary(row => (string)row[0], row => new PmxItemInfo { HasBatchnumber = (string)row[1] == "Y", NumberOfItemsPerPurchaseUnit = (double)row[2] });
    }

    /// <summary>
    /// Batches of items.
    /// </summary>
    public class PmxItemTransactionalInfoProvider : SboProvider
    {
        public PmxItemTransactionalInfoProvider(PmxDbConnection conn)
        {
            Connection = conn;
        }

        public int? GetItemTransactionalInfoKey(string itemCode, string batchNumber) =>
            (int?)Connection.Scalar("SELECT \"InternalKey\" FROM \"PMX_ITRI\" WHERE \"ItemCode\" = $1 AND \"BatchNumber\" = $2", itemCode, batchNumber);

        public int GetCreateItemTransactionalInfoKey(string itemCode, string batchNumber) =>
            GetItemTransactionalInfoKey(itemCode, batchNumber) ??
            (int)Connection.Scalar("INSERT INTO \"PMX_ITRI\" (\"ItemCode\", \"BatchNumber\") VALUES ($1, $2) RETURNING \"InternalKey\"", itemCode, batchNumber);
    }

    public class PmxItemTransactionalBatchAttributeProvider : SboProvider
    {
        public PmxItemTransactionalBatchAttributeProvider(PmxDbConnection conn)
        {
            Connection = conn;
        }

        public void AddUpdateBatchAttributes(Collection<ItemTransactionalBatchAttributeInfo> attributes, int batchKey)
        {
            foreach (ItemTransactionalBatchAttributeInfo attribute in attributes)
                Connection.Execute("INSERT INTO \"PMX_ITBA\" (\"ItriKey\", \"BatchAttributeCode\", \"Value\") VALUES ($1, $2, $3)" +
                    (attribute.CheckForExisting ? " ON CONFLICT (\"ItriKey\", \"BatchAttributeCode\") DO UPDATE SET \"Value\" = EXCLUDED.\"Value\"" : ""),
                    batchKey, attribute.BatchAttributeCode, attribute.AttributeValue);
        }
    }

    public class PmxLogisticUnitIDProvider : SboProvider
    {
        public PmxLogisticUnitIDProvider(PmxDbConnection conn)
        {
            Connection = conn;
        }

        /// <summary>
        /// A new logistic unit with the supplier's ID (or none), and an SSCC made of its key and
        /// the GS1 check digit.
        /// </summary>
        public int GenerateNewLogisticUnit(string supplierLogisticUnitID)
        {
            int key = (int)Connection.Scalar("INSERT INTO \"PMX_LUID\" (\"SupplierLogisticUnitID\") VALUES ($1) RETURNING \"InternalKey\"", supplierLogisticUnitID);
            string digits = key.ToString("D17");
            int sum = digits.Select((digit, i) => (digit - '0') * (i % 2 == 0 ? 3 : 1)).Sum();
            Connection.Execute("UPDATE \"PMX_LUID\" SET \"SSCC\" = $1 WHERE \"InternalKey\" = $2", digits + (10 - sum % 10) % 10, key);
            return key;
        }

        public int GenerateNewLogisticUnitSSCC(string supplierLogisticUnitID, ref string sscc)
        {
            int key = GenerateNewLogisticUnit(supplierLogisticUnitID);
            sscc = GetSSCCByLUID(key);
            return key;
        }

        public string GetSSCCByLUID(int key) => (string)Connection.Scalar("SELECT \"SSCC\" FROM \"PMX_LUID\" WHERE \"InternalKey\" = $1", key);
    }

    public class PmxMoveProvider : SboProvider
    {
        /// <summary>
        /// Makes all moves or, when one lacks stock, none.
        /// </summary>
        public void MakeMoveFromMoveItemInfoList(List<MoveItemInfo> moveItems)
        {
            using (TransactionScope scope = PmxDbConnection.GetNewTransactionScope())
            {
                foreach (MoveItemInfo move in moveItems)
                {
                    if (Connection.Execute("UPDATE \"PMX_INVT\" SET \"Quantity\" = \"Quantity\" - $1 WHERE \"ItemCode\" = $2 AND \"LogUnitIdentKey\" = $3 AND \"Quantity\" >= $1", move.Quantity, move.ItemCode, move.SourceLogisticUnitIdentKey) == 0)
                        throw new FensanixException($"Logistic unit {move.SourceLogisticUnitIdentKey} has less than {move.Quantity} of item {move.ItemCode}.");
                    Connection.Execute("DELETE FROM \"PMX_INVT\" WHERE \"ItemCode\" = $1 AND \"LogUnitIdentKey\" = $2 AND \"Quantity\" <= 0", move.ItemCode, move.SourceLogisticUnitIdentKey);
                    Connection.Execute("INSERT INTO \"PMX_INVT\" (\"ItemCode\", \"LogUnitIdentKey\", \"Quantity\") VALUES ($1, $2, $3) ON CONFLICT (\"ItemCode\", \"LogUnitIdentKey\") DO UPDATE SET \"Quantity\" = \"PMX_INVT\".\"Quantity\" + EXCLUDED.\"Quantity\"", move.ItemCode, move.DestinationLogisticUnitIdentKey, move.Quantity);
                    Connection.Execute("UPDATE \"PMX_LUID\" SET \"MasterLUID\" = $1 WHERE \"InternalKey\" = $2", move.MasterLUID, move.DestinationLogisticUnitIdentKey);
                }
                scope.Complete();
            }
        }
    }

    public class PmxInventoryProvider : SboProvider
    {
        public PmxInventoryProvider(PmxDbConnection conn)
        {
            Connection = conn;
        }
    }

    /// <summary>
    /// The framework's workflow engine is not rebuilt; only AddUpdateScript's unused helper names it.
    /// </summary>
    public class PmxWorkflowProvider : SboProvider
    {
        public PmxWorkflowProvider(PmxDbConnection conn)
        {
            Connection = conn;
        }

        public PmxWorkflow GetWorkflowByName(string name) => throw new NotSupportedException("Workflows are not part of the framework stand-in.");
    }

    public class PmxWorkflowScriptProvider : PmxBOProvider<PmxWorkflowScript>
    {
        public PmxWorkflowScriptProvider(PmxDbConnection conn) : base(conn, "PMX_WFSC", "InternalKey") { }

        public void UpdateSourceFromFileAndCompile(PmxWorkflowScript script, string sourceFilePath, PmxDbConnection conn) =>
            throw new NotSupportedException("Workflows are not part of the framework stand-in.");
    }
}
