/*
 * Flat row with the instance fields and a single discovery_path in place of the JSONmodel
 * discovery_details list.
 */
namespace SOLDERA.API.ILMT.flattenJSONModel
{
	class PASS_THROUGH_A
	{
		public int instance_id { get; set; }
		public int computer_id { get; set; }
		public string product_name { get; set; }
		public string product_publisher_name { get; set; }
		public string product_release { get; set; }
		public string component_detailed_version { get; set; }
		public string discovery_path { get; set; }
	}
}
