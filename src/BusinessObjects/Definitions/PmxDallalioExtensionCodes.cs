/*
 * Holds the string constant that identifies this extension; IDs.ExtCode must stay equal to it.
 */
namespace Fensanix.Sbo.Logex.Dallalio.BusinessObjects.Definitions
{
    public class PmxDallalioExtensionCodes
    {
        public const string DALLALIOCONTROLLER = "SHMRCTRL";
    }
}
