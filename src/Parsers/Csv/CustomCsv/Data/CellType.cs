/*
 * Parser-side cell categories, member for member the same as the view-model CellType.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data
{
	public enum CellType
	{
		Default,
		Keyword,
		Measurement,
		Selection
	}
}
