/*
 * Carries one system row as three string fields: id, name and DNS name.
 */
namespace SOLDERA.API.ILMT.flattenJSONModel
{
	public class System
	{
		public string id { get; set; }
		public string name { get; set; }
		public string dns_name { get; set; }
	}
}
