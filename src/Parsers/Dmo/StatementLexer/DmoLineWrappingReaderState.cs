/*
 * Maps a span of a logical statement, whose wrapped physical lines have been joined, back to file
 * positions, producing one position entry per physical line the span touches. The line and
 * character counts captured at construction anchor each result.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.StatementLexer
{
	public class DmoLineWrappingReaderState : IReaderState
	{
		private readonly int _LineCount;
		private readonly int _CharacterCount;
		private readonly List<int> _PhysicalLineBreaks;

		public DmoLineWrappingReaderState(int lineCount, int characterCount, List<int> physicalLineBreaks)
		{
			_LineCount = lineCount;
			_CharacterCount = characterCount;
			_PhysicalLineBreaks = physicalLineBreaks;
		}

		public int GetCurrentLine()
		{
			return _LineCount;
		}
		/// <summary>
		/// Each break at or before the start pushes the span 3 characters further and one line
		/// down; a break inside the span closes a segment there and resumes 3 characters later.
		/// Scanning stops at the first break past the stop, and empty segments are dropped.
		/// Example: start 5, stop 12, one break at 8 gives (base+5, 3, line), then (base+11, 4,
		/// line+1).
		/// </summary>
		public List<FilePositionInfo> ComputePositionInfos(int logicalStart, int logicalStop)
		{
			List<FilePositionInfo> list = new List<FilePositionInfo>();
			int line = _LineCount;
			int segmentStart = logicalStart;
			for (int i = 0; i < _PhysicalLineBreaks.Count; i++)
			{
				int lineBreak = _PhysicalLineBreaks[i];
				if (lineBreak <= logicalStart)
				{
					line++;
					logicalStart += 3;
					segmentStart += 3;
					logicalStop += 3;
					continue;
				}
				if (lineBreak > logicalStop)
				{
					break;
				}
				int segmentLength = lineBreak - segmentStart;
				if (segmentLength != 0)
				{
					list.Add(new FilePositionInfo(_CharacterCount + segmentStart, segmentLength, line));
				}
				line++;
				logicalStop += 3;
				segmentStart = lineBreak + 3;
			}
			int lastLength = logicalStop - segmentStart;
			if (lastLength != 0)
			{
				list.Add(new FilePositionInfo(_CharacterCount + segmentStart, lastLength, line));
			}
			return list;
		}
	}
}
