/*
 * Lets a controller be given its database connection, which it cannot read back.
 */
using Fensanix.Foundation.Data.Sbo;

namespace Fensanix.Sbo.Logex.Dallalio.Generators.DallalioController
{
    public interface IDallalioController
    {
        PmxDbConnection Connection { set; }
    }
}
