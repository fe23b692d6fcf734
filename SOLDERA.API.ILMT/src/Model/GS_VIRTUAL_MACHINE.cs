namespace SOLDERA.API.ILMT.Model
{
    /// <summary>
    /// Links a virtual machine to the physical host it runs on.
    /// </summary>
    class GS_VIRTUAL_MACHINE
    {
        public string ResourceID { get; set; }
        public string PhysicalResourceID { get; set; }
        public string PhysicalHostName { get; set; }
    }
}
