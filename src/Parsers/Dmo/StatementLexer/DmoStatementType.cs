/*
 * Three statement kinds the Dmo lexer tells apart: command, comment and definition.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.StatementLexer
{
   public enum DmoStatementType
   {
      Command,
      Comment,
      Definition
   }
}
