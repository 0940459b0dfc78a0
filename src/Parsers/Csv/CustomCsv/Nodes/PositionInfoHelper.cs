/*
 * Turns a CSV cell into a positional string. The string carries the trimmed cell text and, when
 * the cell has a source token, one file position for each non-empty line of the token's raw value.
 * The walk over the raw text treats "\r\n", a lone "\r" and a lone "\n" as one line break each.
 * Offsets are measured in the untrimmed token value, so positions can include whitespace that the
 * text drops.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
    public static class PositionInfoHelper
    {
        public static IPositionalString ToPositionalString(CsvCell characteristicName)
        {
            BasicPositionalString positionalName = new BasicPositionalString(characteristicName.Value.Trim());

            // Without a token there is no source location, so the result carries only the text.
            if (characteristicName.CsvToken == null)
            {
                return positionalName;
            }

            // lineStart is the offset of the current line inside the token value, and lineCount
            // counts the breaks seen so far.
            int lineStart = 0;
            int lineCount = 0;
            int position;
            for (position = 0; position < characteristicName.CsvToken.Value.Length; position++)
            {
                char ch = characteristicName.CsvToken.Value[position];
                switch (ch)
                {
                    case '\r':
                        // An empty line, such as two breaks in a row, adds no position.
                        if (position > lineStart)
                        {
                            positionalName.AddPosition(new FilePositionInfo(positionStart: characteristicName.CsvToken.Position + lineStart,
                                length: position - lineStart,
                                lineNumber: characteristicName.CsvToken.LineNumber + lineCount + 1));
                        }

                        if (position + 1 < characteristicName.CsvToken.Value.Length && characteristicName.CsvToken.Value[position + 1] == '\n')
                        {
                            position++;
                        }

                        lineCount++;
                        lineStart = position + 1;
                        break;
                    case '\n':
                        if (position > lineStart)
                        {
                            positionalName.AddPosition(new FilePositionInfo(positionStart: characteristicName.CsvToken.Position + lineStart,
                                length: position - lineStart,
                                lineNumber: characteristicName.CsvToken.LineNumber + lineCount + 1));
                        }
                        lineCount++;
                        lineStart = position + 1;
                        break;
                }
            }

            // After the loop, position equals the value length, so this adds the last line, which
            // has no break after it.
            if (position > lineStart)
            {
                positionalName.AddPosition(new FilePositionInfo(positionStart: characteristicName.CsvToken.Position + lineStart,
                    length: position - lineStart,
                    lineNumber: characteristicName.CsvToken.LineNumber + lineCount + 1));
            }

            return positionalName;
        }
    }
}
