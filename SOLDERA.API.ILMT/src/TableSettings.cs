/*
 * Holds a table name and a fetch size; both constructors set the fetch size to 50000, and the
 * parameterless one leaves the name empty.
 */
using System;

namespace SOLDERA.API.ILMT
{
    public class TableSettings
    {
		#region Fields and Properties
		public string Name { get; set; }
		public int FetchSize { get; set; }
		#endregion

		public TableSettings()
		{
			Name = String.Empty;
			FetchSize = 50000;
		}

		public TableSettings(string TableName)
		{
			Name = TableName;
			FetchSize = 50000;
		}
	}
}
