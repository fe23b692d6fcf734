namespace SOLDERA.API.ILMT.Model
{
    /// <summary>
    /// Physical memory of each machine.
    /// </summary>
    class GS_X86_PC_MEMORY
    {
        public string ResourceID { get; set; }
        public string TotalPhysicalMemory0 { get; set; }
    }
}
