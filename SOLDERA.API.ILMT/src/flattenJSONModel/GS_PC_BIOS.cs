/*
 * Flat row holding processor_brand and one SMBIOS serial beside id.
 */
namespace SOLDERA.API.ILMT.flattenJSONModel
{
	class GS_PC_BIOS
	{
		public int id{ get; set; }
		public string processor_brand { get; set; }
		public string system_serial_number { get; set; }
	}
}
