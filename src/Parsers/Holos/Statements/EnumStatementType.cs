/*
 * Holos statement kinds, as returned by IHolosAsciiStatement.GetStatementType.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos.Statements
{
	public enum EnumStatementType
	{
		Header,
		Measuringprocess,
		Comment,
		Data
	}
}
