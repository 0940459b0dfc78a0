/*
 * Holds the settings for splitting a characteristic name path into parts. The defaults are three
 * separators, '/', tab and space, each created with false, plus a backslash escape character.
 */
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration
{
	public class ColumnCharacteristicNamePathSeparatorConfiguration
	{
		public ColumnCharacteristicNamePathSeparatorConfiguration()
		{
			Separators = new CustomCsvSeperatorList {
				new CustomCsvSeparator('/', false),
				new CustomCsvSeparator('\t', false),
				new CustomCsvSeparator(' ', false)
				};
			// The escape character is preset, but UseEscapeCharacter stays false until set, so the
			// backslash is not applied by default.
			EscapeCharacter = '\\';
		}

		public CustomCsvSeperatorList Separators { get; set; }

		public char EscapeCharacter { get; set; }

		public bool UseEscapeCharacter { get; set; }
	}
}
