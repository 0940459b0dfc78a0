/*
 * Visitor with four Visit overloads, one per concrete statement class, which match the four
 * statement kinds by name; Accept picks the overload.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos.Statements
{
	public interface IHolosAsciiStatementVisitor
	{
		void Visit(HolosAsciiDataStatement holosAsciiStatement);
		void Visit(HolosAsciiHeaderStatement holosAsciiStatement);
		void Visit(HolosAsciiMeasuringProcessStatement holosAsciiStatement);
		void Visit(HolosAsciiCommentStatement holosAsciiStatement);
	}
}
