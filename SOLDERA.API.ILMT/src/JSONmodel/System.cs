/*
 * Classes that mirror nested JSON query results, one outer class per data source. Each outer class
 * pairs a RootObject, holding a total and a list of rows, with a Row type; some rows nest further
 * objects or lists, such as hardware details, operating system versions, SMBIOS entries and
 * discovery details. Property names keep the underscored key spelling, so any name-based mapping
 * must match it exactly. The classes carry no behavior, and the flattenJSONModel types copy or
 * lift these fields into single-level rows.
 */
using System.Collections.Generic;

namespace SOLDERA.API.ILMT.JSONmodel
{

	/// <summary>
	/// Because this class is named System, a bare System inside this namespace resolves to it and
	/// not to the framework namespace.
	/// </summary>
	public class System
	{
		public class Row
		{
			public int id { get; set; }
			public string name { get; set; }
			public string dns_name { get; set; }
		}

		public class RootObject
		{
			/// <summary>
			/// total is a separate value from rows, and nothing here ties it to rows.Count.
			/// </summary>
			public int total { get; set; }
			public List<Row> rows { get; set; }
		}
	}

	class GS_OPERATING_SYSTEM
	{
		public class DetailedHwOperatingSystem
		{
			public string major_version { get; set; }
		}

		public class Row
		{
			public int id { get; set; }
			public string os { get; set; }
			/// <summary>
			/// This is a list of entries, while the flattened GS_OPERATING_SYSTEM keeps only one
			/// major_version string.
			/// </summary>
			public List<DetailedHwOperatingSystem> detailed_hw_operating_systems { get; set; }
		}

		public class RootObject
		{
			public int total { get; set; }
			public List<Row> rows { get; set; }
		}
	}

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

	class GS_PROCESSOR
	{
		public class ComputerHardware
		{
			public string processor_vendor { get; set; }
			public string processor_brand { get; set; }
		}

		public class Row
		{
			public int id { get; set; }
			/// <summary>
			/// Nested object whose vendor and brand the flat GS_PROCESSOR lifts beside id.
			/// </summary>
			public ComputerHardware computer_hardware { get; set; }

		}

		public class RootObject
		{
			public int total { get; set; }
			public List<Row> rows { get; set; }
		}
	}

	class GS_COMPUTER_SYSTEM
	{
		public class ComputerHardware
		{
			public string server_name { get; set; }
			public string server_vendor { get; set; }
			public int node_total_processors { get; set; }
			public string system_model { get; set; }
		}

		public class Row
		{
			public int id { get; set; }
			public int computer_id { get; set; }
			public string hardware_manufacturer { get; set; }
			public string hardware_model { get; set; }
			public int server_processors { get; set; }
			public string type { get; set; }
			/// <summary>
			/// Nested hardware block whose four fields the flat GS_COMPUTER_SYSTEM places beside
			/// this row's own fields.
			/// </summary>
			public ComputerHardware computer_hardware { get; set; }
		}

		public class RootObject
		{
			public int total { get; set; }
			public List<Row> rows { get; set; }
		}
	}

	class GS_WORKSTATION_STATUS
	{
		public class Row
		{
			public int id { get; set; }
			/// <summary>
			/// global:: is required here because System alone would bind to the JSONmodel.System
			/// class declared above, which has no DateTime.
			/// </summary>
			public global::System.DateTime last_seen { get; set; }
		}

		public class RootObject
		{
			public int total { get; set; }
			public List<Row> rows { get; set; }
		}
	}

	class GS_PC_BIOS
	{
		public class ComputerHardware
		{
			public string processor_vendor { get; set; }
			public string processor_brand { get; set; }
		}

		public class DetailedHwSmbio
		{
			public string system_serial_number { get; set; }
		}

		public class Row
		{
			public int id { get; set; }
			public ComputerHardware computer_hardware { get; set; }
			/// <summary>
			/// This is a list of SMBIOS entries, while the flat GS_PC_BIOS holds a single
			/// system_serial_number.
			/// </summary>
			public List<DetailedHwSmbio> detailed_hw_smbios { get; set; }
		}

		public class RootObject
		{
			public int total { get; set; }
			public List<Row> rows { get; set; }
		}
	}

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

	class GS_X86_PC_MEMORY
	{
		public class Row
		{
			public int id { get; set; }
			/// <summary>
			/// total_physical is kept as text rather than a number.
			/// </summary>
			public string total_physical { get; set; }
		}

		public class RootObject
		{
			public int total { get; set; }
			public List<Row> rows { get; set; }
		}
	}

	class PASS_THROUGH_A
	{
		public class DiscoveryDetail
		{
			public string discovery_path { get; set; }
		}

		public class Row
		{
			public int instance_id { get; set; }
			public int computer_id { get; set; }
			public string product_name { get; set; }
			public string product_publisher_name { get; set; }
			public string product_release { get; set; }
			public string component_detailed_version { get; set; }
			/// <summary>
			/// This is a list, while the flat PASS_THROUGH_A carries one discovery_path string.
			/// </summary>
			public List<DiscoveryDetail> discovery_details { get; set; }
		}

		public class RootObject
		{
			public int total { get; set; }
			public List<Row> rows { get; set; }
		}
	}
}
