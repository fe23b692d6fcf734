using System.Collections.Generic;

namespace SOLDERA.API.ILMT.MappingModel
{
	/// <summary>
	/// Machine row mapped from the computer list: id, name and DNS domain.
	/// </summary>
	class System
	{
		public int ResourceID { get; set; }
		public string Name { get; set; }
		public string Domain { get; set; }
	}

	/// <summary>
	/// Processor row mapped from computer_hardware: vendor and brand.
	/// </summary>
	class GS_PROCESSOR
	{
		public int ResourceID { get; set; }
		public string Manufacturer0 { get; set; }
		public string Name0 { get; set; }
	}

	/// <summary>
	/// The server total with the mapped rows.
	/// </summary>
	class systemCombined
	{
		public int total;
		public List<System> rows { get; set; }
	}

	class GS_PROCESSORCombined
	{
		public int total;
		public List<GS_PROCESSOR> rows { get; set; }
	}
}
