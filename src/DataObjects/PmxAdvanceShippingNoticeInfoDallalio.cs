/*
 * Carries one parsed ASNDRow from the XML file to the booking step. DocNum and BaseLine come from
 * the file. BaseEntry is filled in afterwards from a purchase order lookup.
 */
namespace Fensanix.Sbo.Logex.Dallalio.DataObjects
{
#pragma warning disable 1591  // Disable warning for missing xml commentary for public method
#pragma warning disable 1062
    public class PmxAdvanceShippingNoticeInfoDallalio
    {
        #region properties

        public int DocNum { get; set; }
        /// <summary>
        /// Stays 0 after parsing; booking sets it to the purchase order DocEntry found for DocNum.
        /// </summary>
        public int BaseEntry { get; set; }
        public string BaseType { get; set; }
        public int BaseLine { get; set; }
        public string ItemCode { get; set; }
        /// <summary>
        /// Read from the file with '.' as the decimal separator. Booking multiplies it by a
        /// units-per-measure factor to get the inventory quantity.
        /// </summary>
        public double Quantity { get; set; }
        public string BatchNumber { get; set; }
        public string SupplierPalletNumber { get; set; }
        public string ChildSSCCNumber { get; set; }
        public string RevisionNumber { get; set; }
        public string ContainerNumber { get; set; }

        #endregion properties
    }
#pragma warning restore 1591  // Restore warning for missing xml commentary for public method
#pragma warning restore 1062
}
