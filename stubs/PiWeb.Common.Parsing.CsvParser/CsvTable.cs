// Stand-in for the maker's parsing library (Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser): the rows of cells of a parsed CSV text.
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser {
	/// <summary>
	/// Rows of cells, one row per input line (an empty line gives an empty row). Rows may be shorter
	/// than <see cref="TableWidth"/>.
	/// </summary>
	public class CsvTable {
		private readonly List<List<CsvCell>> _Rows;

		public CsvTable( List<List<CsvCell>> rows ) {
			_Rows = rows;
		}

		public int TableHeight => _Rows.Count;

		/// <summary>The number of cells of the longest row.</summary>
		public int TableWidth => _Rows.Count == 0 ? 0 : _Rows.Max( row => row.Count );

		public List<CsvCell> GetRow( int row ) {
			return _Rows[ row ];
		}

		public CsvCell GetCell( int row, int column ) {
			return _Rows[ row ][ column ];
		}
	}
}
