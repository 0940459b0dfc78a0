/*
 * Regex mode for a common column: match against it, or split it.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration
{
	public enum CommonColumnRegExMode
	{
		Match,
		Split
	}
}
