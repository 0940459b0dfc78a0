/*
 * A parsed Holos statement that exposes its ushort token id and its kind, and dispatches to a
 * visitor through Accept.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos.Statements
{
   public interface IHolosAsciiStatement
   {
      GeneralToken<ushort> GetStatementId();
      EnumStatementType GetStatementType();

      void Accept(IHolosAsciiStatementVisitor visitor);
   }
}
