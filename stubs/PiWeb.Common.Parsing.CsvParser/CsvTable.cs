// Stand-in for the maker's parsing library (Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser): the rows of cells of a parsed CSV text.
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser {
	/// <summary>
	/// Rows of cells, one row per input line (an empty line gives an empty row). Rows may be shorter
	/// than <see cref="TableWidth"/>.
	/// </summary>
	public class CsvTable {
		public CsvTable( List<List<CsvCell>> cells ) {
			Cells = cells;
		}

		/// <summary>The rows, each a list of cells.</summary>
		public List<List<CsvCell>> Cells { get; }

		public int TableHeight => Cells.Count;

		/// <summary>The number of cells of the longest row.</summary>
		public int TableWidth => Cells.Count == 0 ? 0 : Cells.Max( row => row.Count );

		public List<CsvCell> GetRow( int row ) {
			return Cells[ row ];
		}

		public CsvCell GetCell( int row, int column ) {
			return Cells[ row ][ column ];
		}
	}
}
