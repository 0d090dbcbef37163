/*
 * Runs the host import program over a folder of notice files and checks what it booked by querying
 * the database. Each test starts from Database.Reset, which yields a connection disposed at the
 * end. Import runs the registration script before the host program and returns the text that the
 * program wrote. One test imports the demo folder and checks both booked lines with their units
 * and batch. The other writes a file whose second line is faulty and checks that the output ends
 * with the expected message and that none of the file's rows were kept.
 */
using System.Data;
using System.IO;
using System.Linq;
using Fensanix.Foundation.Data.Sbo;
using Xunit;

namespace Dallalio.Tests
{
    /// <summary>
    /// Notice files imported through the host program, after AddUpdateScript registered the extension.
    /// </summary>
    public class ImportTests
    {
        /// <summary>
        /// The registration script runs before every import; RegistrationTests shows that repeated
        /// runs still leave a single extension row.
        /// </summary>
        private static string Import(string folder)
        {
            Database.RunAddUpdateScript();
            // The program writes one line per result as "file: message" into this writer, and the
            // tests compare that text.
            StringWriter output = new StringWriter();
            AsnImportHost.Program.Run(folder, output);
            return output.ToString();
        }

        [Fact]
        public void BooksEveryLineOfTheFileAgainstItsPurchaseOrderLine()
        {
            using (PmxDbConnection conn = Database.Reset())
            {
                // The demo's notice.xml produces PMX_ASND keys 1 and 2, one output line each, in
                // that order.
                Assert.Equal("notice.xml: PMX_ASND 1\nnotice.xml: PMX_ASND 2\n", Import(Path.Combine(Database.Stubs, "demo/notices")));

                // The batched line gets new units PAL-NEW (3) and CHILD-1 (4); PAL-EMPTY (1) is reused.
                Assert.Equal(new[]
                {
                    "1 0 BATCHED S0001 Supplier One 30 12 1 3 PAL-NEW 4 CHILD-1 B-001",
                    "1 1 PLAIN S0001 Supplier One 30 6 1 1 PAL-EMPTY   "
                }, Database.Rows(conn, "SELECT a.\"BaseEntry\", a.\"BaseLine\", a.\"ItemCode\", a.\"CardCode\", a.\"CardName\", a.\"InventoryQuantity\", a.\"QuantityPerUom\", a.\"GroupBy\", " +
                        "a.\"MasterLUID\", m.\"SupplierLogisticUnitID\" AS master, a.\"LUID\", c.\"SupplierLogisticUnitID\" AS child, b.\"BatchNumber\" FROM \"PMX_ASND\" a " +
                        "JOIN \"PMX_LUID\" m ON m.\"InternalKey\" = a.\"MasterLUID\" AND m.\"SSCC\" = a.\"MasterSSCC\" LEFT JOIN \"PMX_LUID\" c ON c.\"InternalKey\" = a.\"LUID\" AND c.\"SSCC\" = a.\"SSCC\" " +
                        "LEFT JOIN \"PMX_ITRI\" b ON b.\"InternalKey\" = a.\"ItemTransactionalInfoKey\" WHERE a.\"BaseType\" = '22' ORDER BY a.\"InternalKey\"")
                    .Rows.Cast<DataRow>().Select(row => string.Join(" ", row.ItemArray)));
                // Single() also requires that exactly one batch attribute row exists:
                // REVISION_NUMBER with value R2 on batch B-001.
                Assert.Equal(new object[] { "BATCHED", "B-001", "REVISION_NUMBER", "R2" },
                    Database.Rows(conn, "SELECT b.\"ItemCode\", b.\"BatchNumber\", a.\"BatchAttributeCode\", a.\"Value\" FROM \"PMX_ITRI\" b JOIN \"PMX_ITBA\" a ON a.\"ItriKey\" = b.\"InternalKey\"")
                        .Rows.Cast<DataRow>().Single().ItemArray);
            }
        }

        /// <summary>
        /// A line of the demo file, which creates a batch and two logistic units before the
        /// faulty line comes.
        /// </summary>
        private const string BatchedLine = "<ASNDRow><DocNumber>1001</DocNumber><BaseLine>0</BaseLine><ItemCode>BATCHED</ItemCode><Quantity>2.5</Quantity>" +
            "<BatchNumber>B-001</BatchNumber><SupplierPalletNumber>PAL-NEW</SupplierPalletNumber><ChildSSCCNumber>CHILD-1</ChildSSCCNumber><RevisionNumber>R2</RevisionNumber></ASNDRow>";

        /// <summary>
        /// Each case supplies the second line of the file and the message that must end the output.
        /// A null line writes only an empty ASNDRows root. For example, PLAIN with batch B-002
        /// fails because PLAIN takes no batch numbers.
        /// </summary>
        [Theory]
        [InlineData(null, "File is empty!")]
        [InlineData("<BaseLine>1</BaseLine><ItemCode>BATCHED</ItemCode><BatchNumber>B-002</BatchNumber>", "Item BATCHED is not on line 1 of document 1 of type 22.")]
        [InlineData("<BaseLine>1</BaseLine><ItemCode>PLAIN</ItemCode><BatchNumber>B-002</BatchNumber>", "Item PLAIN has no batch numbers, but a batch number was provided for PMX_ASND.")]
        [InlineData("<BaseLine>0</BaseLine><ItemCode>BATCHED</ItemCode>", "Item BATCHED has batch numbers, but no batch number was provided for PMX_ASND.")]
        [InlineData("<BaseLine>1</BaseLine><ItemCode>PLAIN</ItemCode><SupplierPalletNumber>PAL-STOCK</SupplierPalletNumber>", "supplier pallet PAL-STOCK already has stock.")]
        public void BooksNothingOfAFileWithAFaultyLine(string faultyLine, string error)
        {
            using (PmxDbConnection conn = Database.Reset())
            {
                // A fresh temporary folder holds only faulty.xml, so no other file is imported.
                string folder = Directory.CreateTempSubdirectory().FullName;
                // The faulty line comes after BatchedLine, so the batch and the two units created
                // for the first line must also be undone.
                File.WriteAllText(Path.Combine(folder, "faulty.xml"), faultyLine == null ? "<ASNDRows/>" :
                    $"<ASNDRows>{BatchedLine}<ASNDRow><DocNumber>1001</DocNumber><Quantity>1</Quantity>{faultyLine}</ASNDRow></ASNDRows>");

                string output = Import(folder);
                Assert.StartsWith("faulty.xml: ", output);
                Assert.EndsWith(error + "\n", output);
                // Zero notice lines, zero batches and two logistic units are expected. Those two
                // are the demo's units 1 and 2, so PAL-NEW and CHILD-1 from the batched line were
                // not kept.
                Assert.Equal(new object[] { 0L, 0L, 2L }, Database.Rows(conn,
                    "SELECT (SELECT COUNT(*) FROM \"PMX_ASND\") AS a, (SELECT COUNT(*) FROM \"PMX_ITRI\") AS b, (SELECT COUNT(*) FROM \"PMX_LUID\") AS l").Rows[0].ItemArray);
            }
        }
    }
}
