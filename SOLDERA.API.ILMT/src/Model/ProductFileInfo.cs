namespace SOLDERA.API.ILMT.Model
{
    /// <summary>
    /// Version details of a software file, shared by every machine that has it.
    /// </summary>
    class ProductFileInfo
    {
        public string FileID { get; set; }
        public string FileDescription { get; set; }
        public string FileVersion { get; set; }
        public string FileSize { get; set; }
        public string CompanyName { get; set; }
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
        public string ProductLanguage { get; set; }
    }
}
