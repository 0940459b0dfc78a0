/*
 * Describes a block of table cells as lists of half-open row and column ranges, and expands either
 * list into plain indices.
 */
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data
{
	public class Selection
	{
		public Selection(IReadOnlyList<Range> rowRanges, IReadOnlyList<Range> columnRanges)
		{
			RowRanges = rowRanges;
			ColumnRanges = columnRanges;
		}
		
		/// <summary>
		/// The copy shares the same range lists as the original.
		/// </summary>
		public Selection(Selection previousSelection) : this(previousSelection.RowRanges, previousSelection.ColumnRanges)
		{
		}

		public IReadOnlyList<Range> RowRanges { get; }
		public IReadOnlyList<Range> ColumnRanges { get; }

		public List<int> GetRowIndices()
		{
			return GetIndices(RowRanges);
		}

		public List<int> GetColumnIndices()
		{
			return GetIndices(ColumnRanges);
		}

		/// <summary>
		/// Indices follow range order without sorting or merging, so ranges [2,4) and [6,7) give 2,
		/// 3, 6.
		/// </summary>
		private static List<int> GetIndices(IEnumerable<Range> ranges)
		{
			var result = new List<int>();
			foreach (var range in ranges)
			{
				for (var i = range.Start; i < range.Stop; ++i)
				{
					result.Add(i);
				}
			}
			return result;
		}
	}
}
