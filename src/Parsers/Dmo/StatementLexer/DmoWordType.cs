/*
 * Word categories within a Dmo statement: string, identifier or value.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.StatementLexer
{
	public enum DmoWordType
	{
		String,
		Identifier,
		Value
	}
}
