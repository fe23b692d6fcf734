/*
 * Single flat row merging the computer system row fields with those from its nested hardware
 * block, namely server name, vendor, model and processor count.
 */
namespace SOLDERA.API.ILMT.flattenJSONModel
{
	class GS_COMPUTER_SYSTEM
	{
		public int id{ get; set; }
		public int computer_id { get; set; }
		public string server_name { get; set; }
		public string server_vendor { get; set; }
		public string hardware_manufacturer { get; set; }
		public string hardware_model { get; set; }
		public string system_model { get; set; }
		public int node_total_processors { get; set; }
		public int server_processors { get; set; }
		public string type { get; set; }
	}
}
