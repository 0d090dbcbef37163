/*
 * Runs the registration script twice on a reset database, checks that each run prints the same
 * messages, and checks that exactly one extension row and one parameter row exist afterwards.
 */
using System.Data;
using System.Linq;
using Fensanix.Foundation.Data.Sbo;
using Xunit;

namespace Dallalio.Tests
{
    public class RegistrationTests
    {
        [Fact]
        public void RegistersTheExtensionAndItsParameterOnceOverTwoRuns()
        {
            using (PmxDbConnection conn = Database.Reset())
            {
                // Both runs must print the same four non-empty lines, so the second run reports no
                // extra work.
                for (int run = 0; run < 2; run++)
                    Assert.Equal(new[] { "Connection is open to database", "Connection is open to database", "Extensions", "Done ..." },
                        Database.RunAddUpdateScript().Split('\n', System.StringSplitOptions.RemoveEmptyEntries));

                // Single() fails on zero or two rows, so a duplicate from the second run would
                // fail here.
                Assert.Equal(new object[] { "SHMRCTRL", "IPmxAdvanceShippingNoticeInterface - Dallalio", "IPMXASN",
                        "Fensanix.Sbo.Logex.Dallalio.Extensions.Interfacing.PmxAdvanceShippingNoticeInterfaceDallalio, Fensanix.Sbo.Logex.Dallalio" },
                    Database.Rows(conn, "SELECT \"Code\", \"Name\", \"ExtensionTypeCode\", \"Type\" FROM \"PMX_EXTN\"").Rows.Cast<DataRow>().Single().ItemArray);
                // The parameter belongs to extension SHMRCTRL and has REVISION_NUMBER as its
                // default value, the attribute code that ImportTests expects on the imported
                // batch.
                Assert.Equal(new object[] { "SHMRCTRL.SHM-BAMC", "Batch attribute mapping code", "SHMRCTRL", "CONVSTR", "SHM-BAMC", "REVISION_NUMBER", 0 },
                    Database.Rows(conn, "SELECT \"Code\", \"Name\", \"ExtensionCode\", \"ConvertorCode\", \"GeneralParameterCode\", \"DefaultValue\", \"Sequence\" FROM \"PMX_EXPA\"").Rows.Cast<DataRow>().Single().ItemArray);
            }
        }
    }
}
