/*
 * Flat row placing the nested major_version beside id and os.
 */
namespace SOLDERA.API.ILMT.flattenJSONModel
{
	class GS_OPERATING_SYSTEM
	{
		public int id{ get; set; }
		public string os { get; set; }
		public string major_version { get; set; }
	}
}
