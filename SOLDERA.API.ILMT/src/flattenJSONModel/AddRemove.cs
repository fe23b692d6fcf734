/*
 * Repeats the JSONmodel AddRemove shape in this namespace: a RootObject with a total and a list of
 * Row entries.
 */
using System.Collections.Generic;

namespace SOLDERA.API.ILMT.flattenJSONModel
{
	class AddRemove
	{
		public class Row
		{
			public int computer_id { get; set; }
			public string name { get; set; }
			public string vendor { get; set; }
			public string version { get; set; }
		}

		public class RootObject
		{
			public int total { get; set; }
			public List<Row> rows { get; set; }
		}
	}
}
