/*
 * Flat row lifting nested processor vendor and brand beside id.
 */
namespace SOLDERA.API.ILMT.flattenJSONModel
{
	class GS_PROCESSOR
	{
		public int id{ get; set; }
		public string processor_vendor { get; set; }
		public string processor_brand { get; set; }
	}
}
