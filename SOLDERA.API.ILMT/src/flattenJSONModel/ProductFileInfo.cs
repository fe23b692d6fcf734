/*
 * Duplicates the JSONmodel ProductFileInfo shape: a RootObject with a total and a list of rows
 * holding id, name, version, size and path.
 */
using System.Collections.Generic;

namespace SOLDERA.API.ILMT.flattenJSONModel
{
	class ProductFileInfo
	{
		public class Row
		{
			public int id { get; set; }
			public string name { get; set; }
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
