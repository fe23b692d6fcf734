/*
 * Holds the BIOS manufacturer and serial number for one ResourceID, as strings.
 */
namespace SOLDERA.API.ILMT.Model
{
    class GS_PC_BIOS
    {
        public string ResourceID { get; set; }
        public string Manufacturer0 { get; set; }
        public string SerialNumber0 { get; set; }
    }
}
