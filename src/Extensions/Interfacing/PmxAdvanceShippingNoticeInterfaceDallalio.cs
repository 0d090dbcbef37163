/*
 * Reads advance shipping notice XML files and stores each ASNDRow element as an ASN record linked
 * to a purchase order line. ImportAdvanceShippingNotice checks that the file exists.
 * ImportAdvanceShippingNoticeFromXML parses the rows into info objects, and
 * MakeASNBookingFromInfoList books them inside one transaction scope: it maps document numbers to
 * purchase order entries, checks items and batches, reuses or creates logistic units, and adds one
 * record per row. Booking loads the batch attribute mapping code into a field, and
 * GetBatchAttributesFromAsnInfo needs that value. The result is one DocumentRef per created
 * record.
 */
using Fensanix.Foundation;
using Fensanix.Foundation.Data;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Data.Sbo.BusinessObjects;
using Fensanix.Foundation.Data.Sbo.DataObjects;
using Fensanix.Foundation.Data.Sbo.Utilities;
using Fensanix.Foundation.Diagnostics;
using Fensanix.Sbo.Logex.Data;
using Fensanix.Sbo.Logex.Data.BusinessObjects;
using Fensanix.Sbo.Logex.Data.DataObjects;
using Fensanix.Sbo.Logex.Data.Extensions.Interfacing;
using Fensanix.Sbo.Logex.Data.Providers;
using Fensanix.Sbo.Logex.Dallalio.DataObjects;
using Fensanix.Sbo.Logex.Dallalio.Providers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Transactions;
using System.Xml;

namespace Fensanix.Sbo.Logex.Dallalio.Extensions.Interfacing
{
    public class PmxAdvanceShippingNoticeInterfaceDallalio : IPmxAdvanceShippingNoticeInterface
    {
        /// <summary>
        /// The path is absolute, so even though it is run from the document element it matches only
        /// ASNDRow children of a root element named ASNDRows.
        /// </summary>
        private const string XMLNODEPATH = "/ASNDRows/ASNDRow";
        /// <summary>
        /// Loaded from configuration inside MakeASNBookingFromInfoList before any row is booked.
        /// GetBatchAttributesFromAsnInfo throws while it is still null.
        /// </summary>
        private string m_batchAttributeMappingCode;

        private static readonly ILog s_log = LogProvider.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static class IDs
        {
            /// <summary>
            /// Same value as PmxDallalioExtensionCodes.DALLALIOCONTROLLER; change both together.
            /// </summary>
            public const string ExtCode = "SHMRCTRL";
        }

        /// <summary>
        /// Element names read from each ASNDRow. BaseLine, ItemCode, Quantity and BatchNumber are
        /// read by literal names in the parser instead.
        /// </summary>
        public static class Defs
        {
            public const string DateTimeFormat = "yyyyMMdd";
            public const string DocNumFieldName = "DocNumber";
            public const string SupplierPalletNumberFieldName = "SupplierPalletNumber";
            public const string ChildSSCCNumberFieldName = "ChildSSCCNumber";
            public const string RevisionNumberFieldName = "RevisionNumber";
            public const string ContainerNumberFieldName = "ContainerNumber";
        }
  
        /// <summary>
        /// Returns only files matching *.xml directly in inputPath; subdirectories are not
        /// searched.
        /// </summary>
        public string[] GetFiles(string inputPath)
        {
            return Directory.GetFiles(inputPath, "*.xml");
        }

        /// <summary>
        /// Processes one file and returns one DocumentRef per ASNDRow. Any failure after the
        /// existence check is logged and then thrown again.
        /// </summary>
        public List<DocumentRef> ImportAdvanceShippingNotice(string filePath, PmxDbConnection conn)
        {
            List<DocumentRef> refDocumentList = null;

            // Checked first, so a missing file gives the framework's not-found error rather than
            // an XML load exception.
            if (File.Exists(filePath) == false)
            {
                throw new Foundation.FensanixException(
                    FensanixErrors.FileNotFound(s_log, filePath));
            }

            try
            {
                refDocumentList = ImportAdvanceShippingNoticeFromXML(filePath, conn);
            }
            catch (Exception ex)
            {
                s_log.Error(ex);
                throw ex;
            }

            return refDocumentList;
        }

        /// <summary>
        /// Parses every row before anything is stored, so a bad value in any row fails the file
        /// before booking starts. The whole list is then booked in one call.
        /// </summary>
        private List<DocumentRef> ImportAdvanceShippingNoticeFromXML(string filePath, PmxDbConnection conn)
        {
            List<DocumentRef> refDocList;

            try
            {
                XmlDocument xmldoc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched during Load.
                xmldoc.XmlResolver = null;
                xmldoc.Load(filePath);

                XmlNodeList nodeList = xmldoc.DocumentElement.SelectNodes(XMLNODEPATH);

                // A file with no matching rows is rejected instead of returning an empty list.
                if (nodeList.Count == 0)
                {
                    throw new Exception("File is empty!");
                }

                // A new NumberFormatInfo has invariant settings, and '.' is set as the decimal
                // separator. Quantity text such as "12.5" therefore parses the same under any
                // server culture.
                NumberFormatInfo doubleDecimalLimiter = new NumberFormatInfo();
                doubleDecimalLimiter.NumberDecimalSeparator = ".";

                // Iterate nodes from xml.
                List<PmxAdvanceShippingNoticeInfoDallalio> asnInfos = new List<PmxAdvanceShippingNoticeInfoDallalio>();
                // A missing element leaves its property at the default: 0 for DocNum, BaseLine and
                // Quantity, and null for the string fields.
                foreach (XmlNode node in nodeList)
                {
                    PmxAdvanceShippingNoticeInfoDallalio asnInfo = new PmxAdvanceShippingNoticeInfoDallalio();

                    // Get DocNumFieldName field 
                    if (node[PmxAdvanceShippingNoticeInterfaceDallalio.Defs.DocNumFieldName] != null)
                    {
                        asnInfo.DocNum = Convertor.ConvertToInt32(node[PmxAdvanceShippingNoticeInterfaceDallalio.Defs.DocNumFieldName].InnerText);
                    }
                    
                    // Get Baseline 
                    if (node["BaseLine"] != null)
                    {
                        asnInfo.BaseLine = Convertor.ConvertToInt32(node["BaseLine"].InnerText);
                    }

                    // Get ItemCode
                    if (node["ItemCode"] != null)
                    {
                        asnInfo.ItemCode = node["ItemCode"].InnerText;
                    }

                    // Get Quantity
                    if (node["Quantity"] != null)
                    {
                        asnInfo.Quantity = Convertor.ConvertToDouble(node["Quantity"].InnerText, doubleDecimalLimiter);
                    }
         
                    // Get BatchNumber 
                    if (node["BatchNumber"] != null)
                    {
                        asnInfo.BatchNumber = node["BatchNumber"].InnerText;
                    }

                    // Get SupplierPalletNumberFieldName field
                    if (node[PmxAdvanceShippingNoticeInterfaceDallalio.Defs.SupplierPalletNumberFieldName] != null)
                    {
                        asnInfo.SupplierPalletNumber = node[PmxAdvanceShippingNoticeInterfaceDallalio.Defs.SupplierPalletNumberFieldName].InnerText;
                    }
                
                    // Get ChildSSCCNumberFieldName field
                    if (node[PmxAdvanceShippingNoticeInterfaceDallalio.Defs.ChildSSCCNumberFieldName] != null)
                    {
                        asnInfo.ChildSSCCNumber = node[PmxAdvanceShippingNoticeInterfaceDallalio.Defs.ChildSSCCNumberFieldName].InnerText;
                    }


                    // Get RevisionNumberFieldName
                    if (node[PmxAdvanceShippingNoticeInterfaceDallalio.Defs.RevisionNumberFieldName] != null)
                    {
                        asnInfo.RevisionNumber = node[PmxAdvanceShippingNoticeInterfaceDallalio.Defs.RevisionNumberFieldName].InnerText;
                    }

                    // Get ContainerNumberFieldName
                    if (node[PmxAdvanceShippingNoticeInterfaceDallalio.Defs.ContainerNumberFieldName] != null)
                    {
                        asnInfo.ContainerNumber = node[PmxAdvanceShippingNoticeInterfaceDallalio.Defs.ContainerNumberFieldName].InnerText;
                    }

                    // Every row is treated as referring to a purchase order line. The same type
                    // code is reported when an item does not match its order line.
                    asnInfo.BaseType = "22";

                    asnInfos.Add(asnInfo);
                }

                // Passing true makes booking reject any row where having a batch number does not
                // match the item's batch setting.
                refDocList = MakeASNBookingFromInfoList(asnInfos, filePath, conn, checkOnItriCorrectness: true);
            }
            catch (Exception ex)
            {
                s_log.Error(ex.Message);
                throw ex;
            }

            return refDocList;
        }

        /// <summary>
        /// Maps each purchase order DocNum, held as text, to its DocEntry with a single query. Keys
        /// are the integer DocNum turned into a string, which matches how the caller builds its
        /// lookup keys. A number with no order is simply missing from the result.
        /// </summary>
        private Dictionary<string, int> GetPODocEntryFromDocNum(string[] docNum, PmxDbConnection conn)
        {
            string query = SboCommands.GetPurchaseOrderDocEntryFromDocNum(docNum, conn.DbCultureInfo);

            Dictionary<string, int> dictNumentry = new Dictionary<string, int>();

            using (ISboRecordset resultSet = SboRecordsetHelper.RunQuery(s_log, query, conn))
            {
                while (resultSet.EoF == false)
                {
                    // Dictionary.Add throws if the query returns the same DocNum twice.
                    dictNumentry.Add(resultSet.GetTypedValue<int>("DocNum").ToString(), resultSet.GetTypedValue<int>("DocEntry"));

                    resultSet.MoveNext();
                }
            }
            return dictNumentry;
        }

        /// <summary>
        /// Books all rows as ASN records. It first resolves the purchase orders, their lines and
        /// their business partners. Then, row by row, it checks the item, handles batch information
        /// and master and child logistic units, and adds the record. The scope is completed only
        /// after the loop has finished.
        /// </summary>
        private List<DocumentRef> MakeASNBookingFromInfoList(List<PmxAdvanceShippingNoticeInfoDallalio> asnInfos, string filePath, PmxDbConnection conn, bool checkOnItriCorrectness)
        {
            List<DocumentRef> refDocumentList = new List<DocumentRef>();

            Dictionary<int, CardCodeInfoDallalio> dictCustomer = new Dictionary<int, CardCodeInfoDallalio>();

            Collection<int> resultEntryNumbers = new Collection<int>();

            string query = null;
            
            Dictionary<string, int> dictNumentry;

            // A DocNum that appears on several rows is passed several times. A DocNum with no
            // matching order makes the indexer below throw KeyNotFoundException.
            dictNumentry = GetPODocEntryFromDocNum(asnInfos.Select(a => a.DocNum.ToString()).ToArray(), conn);
            foreach (var asnInfo in asnInfos)
            {
                asnInfo.BaseEntry = dictNumentry[asnInfo.DocNum.ToString()];
            }
            // Adds one empty placeholder per distinct order entry. For example, rows with entries
            // 101, 101 and 205 give the keys 101 and 205. These keys drive the line and partner
            // queries below.
            foreach (var asnInfo in asnInfos)
            {
                if (!dictCustomer.ContainsKey(asnInfo.BaseEntry))
                {
                    dictCustomer.Add(asnInfo.BaseEntry, new CardCodeInfoDallalio());
                }
            }
            // The same distinct entries are copied into a Collection for the query builders and
            // for error messages.
            foreach (int docEntry in dictCustomer.Keys)
            {
                resultEntryNumbers.Add(docEntry);
            }

            // Every lookup, creation and insert for the rows runs inside this scope.
            using (var ts = PmxDbConnection.GetNewTransactionScope())
            {
                PmxAdvanceShippingNoticeProvider asnProv = new PmxAdvanceShippingNoticeProvider(conn);
                PmxItemAllConnectionsProvider itemProv = new PmxItemAllConnectionsProvider(conn);
                PmxItemTransactionalInfoProvider itriProv = new PmxItemTransactionalInfoProvider(conn);
                PmxLogisticUnitIDProvider luidProv = new PmxLogisticUnitIDProvider(conn);
                PmxItemTransactionalBatchAttributeProvider batchAttrProv = new PmxItemTransactionalBatchAttributeProvider(conn);

                //ASN information should contain only purchase orders.
                string docType = "22";
                
                //get for all of the values the purchase order lines.
                query = SboCommands.GetPurchaseOrderLinesOnDocumentLineRefs(resultEntryNumbers, conn.DbCultureInfo);

                DataSet resultPurchaseOrderLines;

                // An empty result means none of the orders exist, and the error reports only the
                // first entry. The lines are copied into a DataSet so each row can filter them
                // after the recordset is disposed.
                using (ISboRecordset resultSet = SboRecordsetHelper.RunQuery(s_log, query, conn))
                {
                    #region Data validation
                    //result should not be empty!
                    if (resultSet.RecordCount == 0)
                    {
                        throw new Foundation.FensanixException(
                            FensanixErrors.CannotProcessASNMessageForNotExistingDocEntries(s_log, filePath, resultEntryNumbers[0]));
                    }
                    #endregion

                    resultPurchaseOrderLines = SboRecordsetHelper.ConvertRecordsetToDataSet(s_log, resultSet);
                }
                
                // select all implicit description for the provided orders
                query = Fensanix.Sbo.Logex.Data.SboCommands.GetCardCodeAndNameDocEntries(resultEntryNumbers, "OPOR", conn.DbCultureInfo);
                // Replaces placeholders with each order's CardCode and CardName. An order missing
                // from this result keeps a placeholder whose values are null.
                using (ISboRecordset resultSet = SboRecordsetHelper.RunQuery(s_log, query, conn))
                {
                    if (resultSet.RecordCount == 0)
                    {
                        //result should not be empty!
                        throw new Foundation.FensanixException(
                            FensanixErrors.CannotProcessASNMessageForNotExistingDocEntries(s_log, filePath, resultEntryNumbers[0]));
                    }

                    while (resultSet.EoF == false)
                    {
                        dictCustomer[resultSet.GetTypedValue<int>("DocEntry")] = new CardCodeInfoDallalio()
                        {
                            CardCode = resultSet.GetTypedValue<string>("CardCode"),
                            CardName = resultSet.GetTypedValue<string>("CardName")
                        };
                        resultSet.MoveNext();
                    }
                }

                // The configuration is read on a separate connection of type Normal. The value
                // must be in the field before the loop, because batch attributes read it from
                // there.
                using (PmxDbConnection connDallalioInfo = PmxDbConnectionMgr.GI.GetOpenDbConnection(PmxDbConnectionType.Normal))
                {
                    PmxDallalioGeneralProvider dallalioGeneralProv = new PmxDallalioGeneralProvider(connDallalioInfo);
                    m_batchAttributeMappingCode = dallalioGeneralProv.Config_BatchAttributeMappingCode();
                }

                //retrieving grouping.
                int groupingId = asnProv.GetNextGroupById();

                // cache all itemInfos in one query and later get the properties from the dictionary in the each row instead of running a separate query
                Dictionary<string, PmxItemInfo> dictItemInfos = itemProv.GetCachedItemInfoInDictionary(asnInfos.Select(a => a.ItemCode).Distinct().ToList());

                #region Fill BO fields
                // Rows are checked and booked in file order. A throw on any row leaves the loop
                // before ts.Complete is reached.
                foreach (PmxAdvanceShippingNoticeInfoDallalio asnInfo in asnInfos)
                {
                    // Master values come from SupplierPalletNumber and child values from
                    // ChildSSCCNumber. Each stays null when its field is empty.
                    int? itriKey = null, luidKeyMaster = null;
                    string sscc = null;
                    int? luidKey = null;
                    string ssccChild = null;

                    // The dictionary indexer throws KeyNotFoundException if the cache has no entry
                    // for this item code.
                    PmxItemInfo itemInfo = dictItemInfos[asnInfo.ItemCode];

                    DocumentRef refDocument = null;
                    double? receiptNumOfItemsPerUoM = null;
                    double? itemNumOfItemsPerOPUn = null;

                    DataRow[] dr = resultPurchaseOrderLines.Tables[0].Select(String.Format("{0} = '{1}' AND {2} = '{3}'", "DocEntry", asnInfo.BaseEntry, "LineNum", asnInfo.BaseLine));

                    DataRow currentDataRow = null;

                    if (dr.Length < 1)
                    {
                        throw new Foundation.FensanixException(
                            FensanixErrors.CannotProcessASNMessageForNotExistingDocEntriesOrLineNums(s_log, filePath, asnInfo.BaseEntry, asnInfo.BaseLine, docType));
                    }
                    else
                    {
                        currentDataRow = dr[0];
                    }

                    double lineQuantity = Convertor.ConvertToDouble(currentDataRow["Quantity"]);
                    // The order line's NumPerMsr is the preferred conversion factor below; it can
                    // be null.
                    receiptNumOfItemsPerUoM = Convertor.ConvertToDoubleNullable(currentDataRow["NumPerMsr"]);

                    // The file's item must equal the order line's item; C# string != is an
                    // ordinal, case-sensitive comparison.
                    if (asnInfo.ItemCode != currentDataRow["ItemCode"].ToString())
                    {
                        throw new Foundation.FensanixException(
                            FensanixErrors.ItemNotFoundInDocument(s_log, asnInfo.ItemCode, asnInfo.BaseType, asnInfo.BaseEntry, asnInfo.BaseLine));
                    }

                    if (checkOnItriCorrectness)
                    {
                        CheckIfItriDataIsCorrect(asnInfo, itemInfo);
                    }

                    // Batch information is handled only when a batch number was given and the item
                    // uses batches. With the check above enabled, a mismatch has already thrown by
                    // this point.
                    if (!string.IsNullOrEmpty(asnInfo.BatchNumber) && itemInfo.HasBatchnumber)
                    {
                        //Get it trans info only for normal batches

                        itriKey = itriProv.GetItemTransactionalInfoKey(asnInfo.ItemCode, asnInfo.BatchNumber);
                        
                        // An existing batch record for this item is reused; otherwise a new one is
                        // created.
                        if (itriKey == null)
                        {
                            itriKey = itriProv.GetCreateItemTransactionalInfoKey(asnInfo.ItemCode, asnInfo.BatchNumber);
                        }
                        if (itriKey != null)
                        {
                            // Stores the row's RevisionNumber as a batch attribute. This throws if
                            // the mapping code was not configured.
                            batchAttrProv.AddUpdateBatchAttributes(GetBatchAttributesFromAsnInfo(asnInfo), itriKey.Value);
                        }
                    }

                    // A logistic unit already registered under this supplier number is reused only
                    // if it holds no stock. Otherwise a new unit is generated, and sscc receives
                    // its SSCC through ref.
                    if (!string.IsNullOrEmpty(asnInfo.SupplierPalletNumber)) 
                    {
                        query = SboCommands.GetLUIDonSupplierLogisticUnitID(asnInfo.SupplierPalletNumber, conn.DbCultureInfo);
                        using (ISboRecordset resultSet = SboRecordsetHelper.RunQuery(s_log, query, conn))
                        {
                            if (resultSet.RecordCount > 0)
                            {
                                // Only the key from the current, first returned row is read.
                                luidKeyMaster = resultSet.GetTypedValue<int?>("InternalKey");
                            }
                        }
                        if (luidKeyMaster == null)
                        {
                            luidKeyMaster = luidProv.GenerateNewLogisticUnitSSCC(asnInfo.SupplierPalletNumber, ref sscc);
                        }
                        else
                        {
                            //hangling used SSCC numbers
                            query = SboCommands.GetCountStockOnLuid(luidKeyMaster.Value, conn.DbCultureInfo);
                            using (ISboRecordset resultSet = SboRecordsetHelper.RunQuery(s_log, query, conn))
                            {
                                // Any row returned by the stock query rejects the whole file.
                                if (resultSet.RecordCount > 0)
                                {
                                    //error 
                                    throw new Foundation.FensanixException(
                                        FensanixErrors.CannotProcessASNMessagSupplierPalletNumberAlreadyHasStock(s_log, filePath, asnInfo.SupplierPalletNumber).ToString());
                                }
                            }
                            // A reused unit keeps its existing SSCC.
                            sscc = luidProv.GetSSCCByLUID(luidKeyMaster.Value);
                        }
                    }

                    // Applies the same reuse-or-create rule to the child unit. A stock conflict
                    // reports the supplier-pallet error with the child number.
                    if (!string.IsNullOrEmpty(asnInfo.ChildSSCCNumber)) 
                    {
                        query = SboCommands.GetLUIDonSupplierLogisticUnitID(asnInfo.ChildSSCCNumber, conn.DbCultureInfo);
                        using (ISboRecordset resultSet = SboRecordsetHelper.RunQuery(s_log, query, conn))
                        {
                            if (resultSet.RecordCount > 0)
                            {
                                luidKey = resultSet.GetTypedValue<int?>("InternalKey");
                            }
                        }

                        if (luidKey == null)
                        {
                            luidKey = luidProv.GenerateNewLogisticUnitSSCC(asnInfo.ChildSSCCNumber, ref ssccChild);
                        }
                        else
                        {
                            //hangling used SSCC numbers
                            query = SboCommands.GetCountStockOnLuid(luidKey.Value, conn.DbCultureInfo);
                            using (ISboRecordset resultSet = SboRecordsetHelper.RunQuery(s_log, query, conn))
                            {
                                if (resultSet.RecordCount > 0)
                                {
                                    //error 
                                    throw new Foundation.FensanixException(
                                        FensanixErrors.CannotProcessASNMessagSupplierPalletNumberAlreadyHasStock(s_log, filePath, asnInfo.ChildSSCCNumber).ToString());
                                }
                            }
                            ssccChild = luidProv.GetSSCCByLUID(luidKey.Value);
                        }
                    }

                    // Factor priority is the order line's NumPerMsr first, then the item's units
                    // per purchase unit when it is non-zero; otherwise the factor stays null.
                    if (!receiptNumOfItemsPerUoM.HasValue)
                    {
                        if (itemInfo.NumberOfItemsPerPurchaseUnit != 0)
                        {
                            itemNumOfItemsPerOPUn = itemInfo.NumberOfItemsPerPurchaseUnit;
                        }
                    }
                    else
                    {
                        itemNumOfItemsPerOPUn = receiptNumOfItemsPerUoM.Value;
                    }
                    
                    // The business object is disposed once it has been added.
                    using (var newAsn = asnProv.GetNewBO())
                    {
                        newAsn.BaseEntry = asnInfo.BaseEntry;
                        newAsn.BaseType = asnInfo.BaseType;
                        newAsn.BaseLine = asnInfo.BaseLine;
                        newAsn.CardCode = dictCustomer[asnInfo.BaseEntry].CardCode;
                        newAsn.CardName = dictCustomer[asnInfo.BaseEntry].CardName;
                        
                        if (!string.IsNullOrEmpty(asnInfo.SupplierPalletNumber))
                        {
                            newAsn.MasterLUID = luidKeyMaster;
                            newAsn.MasterSSCC = sscc;
                        }

                        if (!string.IsNullOrEmpty(asnInfo.ChildSSCCNumber)) 
                        {
                            newAsn.LUID = luidKey;
                            newAsn.SSCC = ssccChild;
                        }

                        if (itriKey != null)
                        {
                            newAsn.ItemTransactionalInfoKey = itriKey;
                        }

                        // Converts the file quantity with the chosen factor, falling back to the
                        // item factor and then to 1. Example: Quantity 3 with NumPerMsr 12 gives
                        // 36 and QuantityPerUom 12. With no line factor and an item factor of 0,
                        // it gives 3 and 1.
                        newAsn.InventoryQuantity = asnInfo.Quantity * ((itemNumOfItemsPerOPUn != null) ? itemNumOfItemsPerOPUn.Value : ((itemInfo.NumberOfItemsPerPurchaseUnit != 0) ? itemInfo.NumberOfItemsPerPurchaseUnit : 1));
                        newAsn.QuantityPerUom = (itemNumOfItemsPerOPUn != null) ? itemNumOfItemsPerOPUn.Value : ((itemInfo.NumberOfItemsPerPurchaseUnit != 0) ? itemInfo.NumberOfItemsPerPurchaseUnit : 1);
                        // All records from one file share the GroupBy value taken once before the
                        // loop.
                        newAsn.GroupBy = groupingId;
                        newAsn.ItemCode = asnInfo.ItemCode;
                        // The key returned by AddBO becomes the reference to the new PMX_ASND
                        // record.
                        refDocument = new DocumentRef("PMX_ASND", Convert.ToInt32(asnProv.AddBO(newAsn)));
                    }

                    refDocumentList.Add(refDocument);
                }

                // Reached only after every row has been booked; any earlier throw skips it.
                ts.Complete();
                #endregion Fill BO fields
            }

            return refDocumentList;

        }
        /// <summary>
        /// Builds a single attribute that stores the row's RevisionNumber under the configured
        /// mapping code, and the value is null if the element was missing. It relies on
        /// MakeASNBookingFromInfoList having loaded the code first.
        /// </summary>
        private Collection<ItemTransactionalBatchAttributeInfo> GetBatchAttributesFromAsnInfo(PmxAdvanceShippingNoticeInfoDallalio asnInfo)
        {
            if (m_batchAttributeMappingCode == null)
            {
                throw new Foundation.FensanixException("The batch atrribute mapping code on the controller is not set. This means no batch attribute can be set.");
            }

            Collection<ItemTransactionalBatchAttributeInfo> batchAttributes = new Collection<ItemTransactionalBatchAttributeInfo>();

            
            batchAttributes.Add(new ItemTransactionalBatchAttributeInfo()
            {
                ItemCode = asnInfo.ItemCode,
                BatchAttributeCode = m_batchAttributeMappingCode,
                AttributeValue = asnInfo.RevisionNumber,
                ValueConvertor = "CONVSTR",
                CheckForExisting = true
            });
           
            return batchAttributes;
        }

        /// <summary>
        /// Throws when the presence of a batch number disagrees with the item: an empty batch
        /// number for an item that uses batches, or a batch number for an item without batches.
        /// </summary>
        private static void CheckIfItriDataIsCorrect(PmxAdvanceShippingNoticeInfoDallalio asnInfo, PmxItemInfo itemInfo)
        {
            //check if info is filled correctly
            if ((String.IsNullOrEmpty(asnInfo.BatchNumber) && itemInfo.HasBatchnumber) ||
                (!String.IsNullOrEmpty(asnInfo.BatchNumber) && !itemInfo.HasBatchnumber))
            {
                //error, item has batchnumbers but no data passed
                if (String.IsNullOrEmpty(asnInfo.BatchNumber) && itemInfo.HasBatchnumber)
                {
                    throw new Foundation.FensanixException(FensanixErrors.ItemHasBatchnumberNoBatchnumberProvided(s_log, asnInfo.ItemCode, "PMX_ASND").ToString());
                }
                else if (!String.IsNullOrEmpty(asnInfo.BatchNumber) && !itemInfo.HasBatchnumber)
                {
                    //error, item has no batchnumber but batchnumber data passed
                    throw new Foundation.FensanixException(FensanixErrors.ItemHasNoBatchnumberBatchnumberProvided(s_log, asnInfo.ItemCode, "PMX_ASND").ToString());
                }
                else
                {
                    throw new Foundation.FensanixException(FensanixErrors.ItriShouldBeSetForItem(s_log, asnInfo.ItemCode, "PMX_ASND").ToString());
                }
            }
        }
    }
    /// <summary>
    /// Holds the business partner code and name for one purchase order entry. It starts as an empty
    /// placeholder and is replaced once the partner query returns that entry.
    /// </summary>
    internal class CardCodeInfoDallalio
    {
        public string CardCode { get; set; }
        public string CardName { get; set; }
    }
}
