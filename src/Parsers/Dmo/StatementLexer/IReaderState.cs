/*
 * Reader position access: a list of file positions for a logical start-to-stop range, plus the
 * current line.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.StatementLexer
{
   public interface IReaderState
   {
      List<FilePositionInfo> ComputePositionInfos(int logicalStart, int logicalStop);
      int GetCurrentLine();
   }
}
