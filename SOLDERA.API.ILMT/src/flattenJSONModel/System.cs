namespace SOLDERA.API.ILMT.flattenJSONModel
{
	public class System
	{
		/// <summary>
		/// These members have no modifier, so they are private and invisible to serializers by
		/// default.
		/// </summary>
		string id { get; set; }
		string name { get; set; }
		string dns_name { get; set; }
	}
}
