// Stand-in for the maker's parsing library (Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser): the raw text of a CSV cell with its place in the input.
namespace Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser {
	/// <summary>
	/// The raw text of a cell as it stands in the input (inside the text qualifiers, escapes kept, line
	/// breaks of a multi-line cell kept), its 0-based absolute offset, 0-based position in its line,
	/// 0-based line number and length.
	/// </summary>
	public class CsvToken {
		public CsvToken() : this( string.Empty ) {
		}

		public CsvToken( string value ) {
			Value = value;
			Length = value?.Length ?? 0;
		}

		public CsvToken( string value, int position, int linePosition, int lineNumber, int length ) {
			Value = value;
			Position = position;
			LinePosition = linePosition;
			LineNumber = lineNumber;
			Length = length;
		}

		public string Value { get; }
		public int Position { get; }
		public int LinePosition { get; }
		public int LineNumber { get; }
		public int Length { get; }
	}
}
