using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

/// <summary>
/// CSV tokenising options. The default constructor sets none of them, so Separators stays null and
/// the enum stays at its zero value until it is assigned or deserialised.
/// </summary>
public class CustomCsvFormatSettings
{
	#region Properties

	/// <summary>
	///   Should consecutive separators (e.g. the second comma in "Value1,,Value2") be considered?
	/// </summary>
	public bool ConsiderConsecutiveSeparator { get; set; }

	/// <summary>
	///   Text qualifier, i.e. escape character that indicates where the separator is not to be interpreted
	/// </summary>
	public TextQualifierType TextQualifier { get; set; }

	/// <summary>
	///   Value separators, e.g. ',' in case the separator is a comma.
	/// </summary>
	public CustomCsvSeperatorList Separators { get; set; }

	#endregion
}
