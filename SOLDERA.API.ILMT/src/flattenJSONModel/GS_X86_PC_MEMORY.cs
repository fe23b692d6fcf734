/*
 * Same Row and RootObject shape as the JSONmodel version, and total_physical stays a string.
 */
using System.Collections.Generic;

namespace SOLDERA.API.ILMT.flattenJSONModel
{
	class GS_X86_PC_MEMORY
	{
		public class Row
		{
			public int id { get; set; }
			public string total_physical { get; set; }
		}

		public class RootObject
		{
			public int total { get; set; }
			public List<Row> rows { get; set; }
		}
	}
}
