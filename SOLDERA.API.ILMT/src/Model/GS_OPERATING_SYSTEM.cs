/*
 * Holds one operating-system record per ResourceID, with build, caption, language, directories and
 * memory sizes. Every field is a string, numbers and dates included, so any arithmetic or date
 * logic must first parse it and must handle empty or null values.
 */
namespace SOLDERA.API.ILMT.Model
{
    class GS_OPERATING_SYSTEM
    {
        public string ResourceID { get; set; }
        public string BootDevice0 { get; set; }
        public string BuildNumber0 { get; set; }
        public string Caption0 { get; set; }
        public string CountryCode0 { get; set; }
        public string CSDVersion0 { get; set; }
        public string InstallDate0 { get; set; }
        public string Manufacturer0 { get; set; }
        public string Name0 { get; set; }
        public string OSLanguage0 { get; set; }
        public string SystemDirectory0 { get; set; }
        public string TotalVirtualMemorySize0 { get; set; }
        public string TotalVisibleMemorySize0 { get; set; }
        public string Version0 { get; set; }
        public string WindowsDirectory0 { get; set; }
    }
}
