/*
 * Duplicates the JSONmodel SystemSoftwareFile shape, and its rows are keyed by computer_id rather
 * than an id of their own.
 */
using System.Collections.Generic;

namespace SOLDERA.API.ILMT.flattenJSONModel
{
	class SystemSoftwareFile
	{
		public class Row
		{
			public int computer_id { get; set; }
			public string version { get; set; }
			public int size { get; set; }
			public string path { get; set; }
		}

		public class RootObject
		{
			public int total { get; set; }
			public List<Row> rows { get; set; }
		}
	}
}
