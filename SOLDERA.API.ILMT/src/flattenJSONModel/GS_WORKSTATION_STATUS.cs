/*
 * Keeps the nested Row and RootObject shape of the JSONmodel version unchanged instead of a single
 * flat row.
 */
using System.Collections.Generic;

namespace SOLDERA.API.ILMT.flattenJSONModel
{
	class GS_WORKSTATION_STATUS
	{
		public class Row
		{
			public int id { get; set; }
			/// <summary>
			/// global:: makes DateTime resolve from the root System namespace whatever System type
			/// is in scope.
			/// </summary>
			public global::System.DateTime last_seen { get; set; }
		}

		public class RootObject
		{
			public int total { get; set; }
			public List<Row> rows { get; set; }
		}
	}
}
