/*
 * Derives new selections that narrow one axis to given rows or columns while reusing the other
 * axis's ranges from the current selection. It also compresses index lists into half-open ranges.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data
{
	public static class SelectionHelper
	{
		public static Selection GetCurrentSelectionForSingleRow(int rowIndex, Selection currentSelection)
		{
			return new Selection(new List<Range> { new Range(rowIndex) }, currentSelection.ColumnRanges);
		}
		
		public static Selection GetCurrentSelectionForListOfRows(List<int> rows, Selection currentSelection)
		{
			return new Selection(GetRangesForIndices(rows), currentSelection.ColumnRanges);
		}
		
		public static Selection GetCurrentSelectionForSingleColumn(int columnIndex, Selection currentSelection)
		{
			return new Selection(currentSelection.RowRanges, new List<Range> { new Range(columnIndex) });
		}

		public static Selection GetCurrentSelectionForListOfColumns(List<int> columns, Selection currenSelection)
		{
			return new Selection(currenSelection.RowRanges, GetRangesForIndices(columns));
		}

		/// <summary>
		/// Sorts the given list in place, then closes a range at each gap, so 7, 1, 2, 3, 5 becomes
		/// [1,4), [5,6), [7,8). An empty list yields no ranges, and a single index skips sorting.
		/// </summary>
		public static List<Range> GetRangesForIndices(List<int> indices)
		{
			var result = new List<Range>();
			if (indices.IsNullOrEmpty())
			{
				return result;
			}

			if (indices.Count == 1)
			{
				result.Add(new Range(indices[0], indices[0] + 1));
				return result;
			}

			indices.Sort();
			var current = indices[0];

			for (var i = 1; i < indices.Count; ++i)
			{
				if (indices[i] != indices[i - 1] + 1)
				{
					result.Add(new Range(current, indices[i - 1] + 1));
					current = indices[i];
				}
			}

			// The last run is closed after the loop because no gap follows it.
			result.Add(new Range(current, indices[indices.Count - 1] + 1));
			return result;
		}
	}
}
