namespace SOLDERA.API.ILMT.Model
{
    /// <summary>
    /// A software file found on a machine.
    /// </summary>
    class SystemSoftwareFile
    {
        public string ResourceID { get; set; }
        public string FileID { get; set; }
        public string FileName { get; set; }
        public string InstallDate { get; set; }
    }
}
