// Stand-in for the maker's parsing library (Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser): one cell of a parsed CSV table.
namespace Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser {
	/// <summary>
	/// A cell: its text (text qualifiers removed, escaped qualifiers undone) and the token it was read
	/// from, which is null for cells made by the code.
	/// </summary>
	public class CsvCell {
		public CsvCell( string value ) : this( value, null ) {
		}

		public CsvCell( string value, CsvToken token ) {
			Value = value;
			CsvToken = token;
		}

		public string Value { get; }
		public CsvToken CsvToken { get; }
	}
}
