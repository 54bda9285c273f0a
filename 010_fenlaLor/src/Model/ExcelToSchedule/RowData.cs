/*
 * Holds one row's number, the value used to match it, and a list of its cell strings, which starts
 * empty.
 */
namespace fenlaLor.Model.ExcelToSchedule
{
	using System.Collections.Generic;

	public class RowData
	{
		public RowData(int rowNumber, string rowMatchValue)
		{
			RowNumber = rowNumber;
			RowMatchValue = rowMatchValue;
			Items = new List<string>();
		}

		public string RowMatchValue { get; }
		public int RowNumber { get; }
		public List<string> Items { get; }
	}
}
