/*
 * Reads name/value lines from the top of a text file into a FaroTxtFileHeader. It stops at the end
 * of input or at the first line starting with "+--"; that border line is read and not kept. Each
 * other line is split at the first delimiter: the trimmed text before it becomes the name token
 * and the rest becomes the value token. Blank lines, lines without the delimiter and lines with an
 * empty name add no variable.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.FaroTxt.FileHeader
{
	using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
	using Zenlelio.WELVIREL.PiWeb.Common.Collections;
	using System.Linq;

	public class FaroTxtHeaderReader
	{
		private readonly LineCountingReader _Reader;
		private readonly char _Delimeter;

		public FaroTxtHeaderReader(LineCountingReader reader, char delimeter)
		{
			this._Reader = reader;
			this._Delimeter = delimeter;
		}

		public FaroTxtFileHeader Read()
		{
			FaroTxtFileHeader fileHeader = new FaroTxtFileHeader();

			GeneralToken<string> line = this._Reader.ReadLineToken();

			while ((line != null && !(line.Value.StartsWith("+--", System.StringComparison.CurrentCulture))))
			{

				LineLexingContext context = line.ToLineLexingContext();
				if (context.IsEmpty())
				{
					line = this._Reader.ReadLineToken();
					continue;
				}

				FaroTxtHeaderVariable headerVariable = new FaroTxtHeaderVariable();

				headerVariable.Name = this.ConsumeStringToDivider(context, this._Delimeter);
				// No delimiter was found, so the whole line was taken as a name and the context is
				// now empty; the line is dropped.
				if (context.IsEmpty())
				{
					line = this._Reader.ReadLineToken();
					continue;
				}
				context.MoveStartIndex(1);
				headerVariable.Value = this.ConsumeStringToEnd(context);
				if (!context.IsEmpty()) 
				{
                    context.MoveStartIndex(1);
                }

				if (!headerVariable.Name.Value.IsNullOrEmpty())
                {
					fileHeader.Add(headerVariable);
				}

				line = this._Reader.ReadLineToken();
			}

			return fileHeader;
		}

		/// <summary>
		/// With ':' as the divider, the context "  Size : 12" is trimmed and scanned up to the
		/// first ':'. It yields the name token "Size" positioned at 'S' and leaves ": 12" in the
		/// context for the caller.
		/// </summary>
		private GeneralToken<string> ConsumeStringToDivider(LineLexingContext context, char divider)
		{
			context.Trim();

			int end = 0;
			for (; end < context.GetLength(); end++)
			{
				if (context[end] == divider)
				{
					break;
				}
			}

			int begin = context.GetAbsolutePosition();
			int beginLinePosition = context.GetLinePosition();

			string value = context.Substring(0, end).Trim();
			context.MoveStartIndex(end);

			return context.TokenProvider.Create<string>(begin, context.GetLineNumber(), value.Length, beginLinePosition, value);

		}

		/// <summary>
		/// A value made only of '-' placeholders becomes an empty value at the same position, so
		/// "a-b" is kept as read.
		/// </summary>
		private GeneralToken<string> ConsumeStringToEnd(LineLexingContext context)
		{
			// The check runs on the trimmed value, so " -- " is cleared as well, while an empty
			// value is returned unchanged.
			GeneralToken<string> content = context.ConsumeStringToEnd();
			if (!content.Value.IsEmpty())
            {
				if (content.Value.Trim().All(c => c.Equals('-')))
				{
					return context.TokenProvider.Create<string>(content.Position, content.Line, 0, content.LinePosition, string.Empty);
				}
			}

			return content;
		}
	}
}
