/*
 * Holds computer-system details for one ResourceID; every value, including the processor count and
 * the VIRTUAL flag, is a string that callers must parse.
 */
namespace SOLDERA.API.ILMT.Model
{
    class GS_COMPUTER_SYSTEM
    {
        public string ResourceID { get; set; }
        public string Manufacturer0 { get; set; }
        public string Model0 { get; set; }
        public string NumberOfProcessors0 { get; set; }
        public string SystemType0 { get; set; }
        /// <summary>
        /// "1" for a virtual machine, "0" otherwise.
        /// </summary>
        public string VIRTUAL { get; set; }
    }
}
