/*
 * Wrappers pairing a total count with a list of rows, one per data source, plus a virtual machine
 * row type and its wrapper. Most wrappers list the flat classes directly. The workstation,
 * software file, product file and memory wrappers list nested Row types, because those classes
 * keep the Row and RootObject shape. In every wrapper total is a public field while rows is a
 * property, which matters for serializers that ignore fields by default.
 */
using System.Collections.Generic;

namespace SOLDERA.API.ILMT.flattenJSONModel
{
	class systemFlattened
	{
		public int total;
		public List<System> rows { get; set; }
	}

	class GS_OPERATING_SYSTEMFlattened
	{
		public int total;
		public List<GS_OPERATING_SYSTEM> rows { get; set; }
	}

	class GS_PROCESSORFlattened
	{
		public int total;
		public List<GS_PROCESSOR> rows { get; set; }
	}

	class GS_COMPUTER_SYSTEMFlattened
	{
		public int total;
		public List<GS_COMPUTER_SYSTEM> rows { get; set; }
	}

	class GS_WORKSTATION_STATUSFlattened
	{
		public int total;
		/// <summary>
		/// Each element is the nested Row of the wrapper class, which carries the row
		/// properties.
		/// </summary>
		public List<GS_WORKSTATION_STATUS.Row> rows { get; set; }
	}

	class GS_PC_BIOS_Flattened
	{
		public int total;
		public List<GS_PC_BIOS> rows { get; set; }
	}

	class SystemSoftwareFileFlattened
	{
		public int total;
		/// <summary>
		/// Each element is SystemSoftwareFile.Row, which carries the file fields.
		/// </summary>
		public List<SystemSoftwareFile.Row> rows { get; set; }
	}

	class ProductFileInfoFlattened
	{
		public int total;
		/// <summary>
		/// Uses the nested Row, since ProductFileInfo itself has no row properties.
		/// </summary>
		public List<ProductFileInfo.Row> rows { get; set; }
	}

	class GS_X86_PC_MEMORYFlattened
	{
		public int total;
		/// <summary>
		/// Uses the nested Row, since GS_X86_PC_MEMORY itself has no row properties.
		/// </summary>
		public List<GS_X86_PC_MEMORY.Row> rows { get; set; }
	}

	class PASS_THROUGH_AFlattened
	{
		public int total;
		public List<PASS_THROUGH_A> rows { get; set; }
	}

	class GS_VIRTUAL_MACHINE
	{
		/// <summary>
		/// id, parent_id and computer_id are strings here, unlike the int ids of the other rows.
		/// </summary>
		public string id { get; set; }
		public string parent_id { get; set; }
		public string computer_id { get; set; }
		public string type { get; set; }
		public string host_name { get; set; }
		/// <summary>
		/// children is a list of strings.
		/// </summary>
		public List<string> children { get; set; }
	}

	class GS_VIRTUAL_MACHINEFlattened
	{
		public int total;
		public List<GS_VIRTUAL_MACHINE> rows { get; set; }
	}
}
