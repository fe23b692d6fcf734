/*
 * Holds processor details tied to a ResourceID; clock speed, family and the other numbers are kept
 * as unparsed strings.
 */
namespace SOLDERA.API.ILMT.Model
{
    class GS_PROCESSOR
    {
        public string ResourceID { get; set; }
        public string DeviceID0 { get; set; }
        public string Family0 { get; set; }
        public string Manufacturer0 { get; set; }
        public string MaxClockSpeed0 { get; set; }
        public string Name0 { get; set; }
        public string SocketDesignation0 { get; set; }

    }
}
