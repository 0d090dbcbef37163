/*
 * Defines the parameter code for batch attribute mapping and its default value.
 */
namespace Fensanix.Sbo.Logex.Dallalio.BusinessObjects.Definitions
{
    public class PmxDallalioExtensionParameterCodes
    {
        public const string BATCHATTRIBUTEMAPPINGCODE = "SHM-BAMC";
        public const string BATCHATTRIBUTEMAPPINGCODE_DEFVAL = "REVISION_NUMBER";
    }
}
