// Stand-in for the maker's parsing library (Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser): how a CSV text is split.
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser {
	/// <summary>
	/// The separators, the text qualifier ('\0' for none) and whether each of several consecutive
	/// separators counts ("a,,b" gives an empty cell) or they count as one. Without the last two, there
	/// is no qualifier (the caller puts quoted cells together itself) and every separator counts.
	/// </summary>
	public class Settings {
		public Settings( List<char> separators ) : this( separators, '\0', true ) {
		}

		public Settings( List<char> separators, char textQualifier, bool considerConsecutiveSeparator ) {
			Separators = separators ?? new List<char>();
			TextQualifier = textQualifier;
			ConsiderConsecutiveSeparator = considerConsecutiveSeparator;
		}

		public List<char> Separators { get; }
		public char TextQualifier { get; }
		public bool ConsiderConsecutiveSeparator { get; }
	}
}
