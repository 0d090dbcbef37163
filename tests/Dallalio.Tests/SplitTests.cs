/*
 * Splits 25 of PLAIN from unit 2 into child units of at most 10 under one master unit, then checks
 * which master each child's stock sits under and how many units carry an SSCC.
 */
using System.Data;
using System.Linq;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Sbo.Logex.Dallalio.Providers;
using Fensanix.Sbo.Logex.Data.DataObjects;
using Xunit;

namespace Dallalio.Tests
{
    public class SplitTests
    {
        /// <summary>
        /// The demo's unit 2 (PAL-STOCK) holds 25 of PLAIN; unit 1 (PAL-EMPTY) can be a given master.
        /// </summary>
        [Theory]
        [InlineData(null, 3, 6)]
        [InlineData(1, 1, 5)]
        public void SplitsTheStockIntoChildUnitsUnderOneMaster(int? givenMaster, int master, long units)
        {
            using (PmxDbConnection conn = Database.Reset())
            {
                // Splitting 25 in chunks of 10 gives stock rows of 10, 10 and 5.
                new PmxDallalioMoveProvider(conn).CreateMasterAndChildSSCC(new MoveItemInfo { ItemCode = "PLAIN", SourceLogisticUnitIdentKey = 2 }, 25, 10, givenMaster);

                // Without a given master, the new master takes key 3; with master 1 given, the
                // demo's unit 1 is reused.
                Assert.Equal(new[] { $"{master} 10", $"{master} 10", $"{master} 5" }, Database.Rows(conn,
                    "SELECT l.\"MasterLUID\", i.\"Quantity\" FROM \"PMX_INVT\" i JOIN \"PMX_LUID\" l ON l.\"InternalKey\" = i.\"LogUnitIdentKey\" ORDER BY l.\"InternalKey\"")
                    .Rows.Cast<DataRow>().Select(row => string.Join(" ", row.ItemArray)));
                // The counts differ by one between the cases because only the case without a given
                // master creates a master unit.
                Assert.Equal(units, Database.Rows(conn, "SELECT COUNT(*) FROM \"PMX_LUID\" WHERE \"SSCC\" IS NOT NULL").Rows[0][0]);
            }
        }
    }
}
