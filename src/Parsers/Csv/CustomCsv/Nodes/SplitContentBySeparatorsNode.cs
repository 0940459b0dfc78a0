/*
 * Runs the wrapped content node and splits the value of each returned cell at any of the
 * configured separator characters. It yields one cell per non-empty piece, in the order the pieces
 * appear. When escaping is on, an escape character before a separator makes that separator
 * literal, and a doubled escape stands for one escape character. Stray escapes throw a
 * CsvFlowException, and an escape character that is also a separator throws a
 * CsvConfigurationException. When a cell carries a CsvToken, the token is split the same way so
 * each piece can keep a token pointing at its own position; otherwise a fresh token is built from
 * the piece text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Exceptions;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
	public class SplitContentBySeparatorsNode : IGetContentListFlowExecutable
	{
		/// <summary>
		/// An empty list leaves every cell unsplit.
		/// </summary>
		private readonly List<char> _Separators;
		private readonly bool _UseEscaping;
		private readonly char _EscapeCharacter;

		private readonly IGetContentListFlowExecutable _ContentNodes;

		public SplitContentBySeparatorsNode(IGetContentListFlowExecutable contentNodes, List<char> separators,
			bool useEscaping, char escapeChar)
		{
			_ContentNodes = contentNodes;
			_Separators = separators;
			_UseEscaping = useEscaping;
			_EscapeCharacter = escapeChar;
		}

		private List<CsvCell> GetCellsSeparatedByPath(CsvCell cell)
		{
			if (_Separators.Count == 0)
			{
				return new List<CsvCell> { cell };
			}

			// Escaping is only applied when enabled; otherwise escape characters are ordinary
			// text.
			if (_UseEscaping)
			{
				return SeparateCellByPathWithEscaping(cell, _EscapeCharacter, _Separators);
			}

			return SeparateCellByPath(cell, _Separators);
		}

		/// <summary>
		/// Walks from separator to separator and keeps escape characters in the pieces; they are
		/// removed later, piece by piece. Empty pieces from leading, trailing or adjacent
		/// separators are dropped. With separator / and escape \, the value a/b\/c gives a and
		/// b\/c.
		/// </summary>
		private List<string> SeparateStringBySeparatorsWithEscaping(string value, char escapeChar, List<char> separators)
		{
			var result = new List<string>();
			CheckEscapeCharsConsistency(value, escapeChar, separators);

			var valueStartIndex = 0;
			for (var i = 0; i < value.Length; ++i)
			{
				i = FindNextSeparatorWithEscaping(value, separators, escapeChar, i);
				if (i == -1)
				{
					var lastValue = value.Substring(valueStartIndex);
					if (lastValue.IsNullOrEmpty())
					{
						break;
					}

					result.Add(lastValue);
					break;
				}

				var separatedString = value.Substring(valueStartIndex, i - valueStartIndex);
				if (!separatedString.IsNullOrEmpty())
				{
					result.Add(separatedString);
				}

				// The next piece starts after the separator, which is also where the loop
				// increment resumes the search.
				valueStartIndex = i + 1;
			}

			return result;
		}

		private List<CsvCell> SeparateCellByPathWithEscaping(CsvCell cell, char escapeChar, List<char> separators)
		{
			var result = new List<CsvCell>();
			var separatedCurrentStrings = SeparateStringBySeparatorsWithEscaping(cell.Value, escapeChar, separators);
			if (cell.CsvToken == null)
			{
				foreach (var separatedCurrentString in separatedCurrentStrings)
				{
					var stringWithoutEscapeChars = RemoveEscapeCharacterFromString(separatedCurrentString, separators, escapeChar);
					stringWithoutEscapeChars = RemoveDuplicatedEscapeCharacters(stringWithoutEscapeChars, escapeChar);
					if (cell.CsvToken == null)
					{
						result.Add(new CsvCell(stringWithoutEscapeChars,
							new CsvToken(stringWithoutEscapeChars)));
					}
				}
			}
			else
			{
				// Token pieces come from the same escaped text, so their values match the raw
				// pieces before escape removal.
				var separatedCurrentTokens = SeparateTokenByPathWithEscaping(cell.CsvToken, escapeChar, separators);
				foreach (var separatedCurrentString in separatedCurrentStrings)
				{
					// Find takes the first token with equal text, case-sensitive, so repeated
					// pieces share the earliest position. A piece with no match keeps the whole
					// original token.
					var token = separatedCurrentTokens.Find(x => x.Value.Equals(separatedCurrentString));
					var stringWithoutEscapeChars =
						RemoveEscapeCharacterFromString(separatedCurrentString, separators, escapeChar);
					stringWithoutEscapeChars = RemoveDuplicatedEscapeCharacters(stringWithoutEscapeChars, escapeChar);
					if (token != null)
					{
						result.Add(new CsvCell(stringWithoutEscapeChars, token));
					}
					else
					{
						result.Add(new CsvCell(stringWithoutEscapeChars, cell.CsvToken));
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Mirrors SeparateStringBySeparatorsWithEscaping, but turns each piece into a token offset
		/// by its start index within the original value.
		/// </summary>
		private List<CsvToken> SeparateTokenByPathWithEscaping(CsvToken csvToken, char escapeChar, List<char> separators)
		{
			CheckEscapeCharsConsistency(csvToken.Value, escapeChar, separators);

			var valueStartIndex = 0;
			var result = new List<CsvToken>();

			for (var i = 0; i < csvToken.Value.Length; ++i)
			{
				i = FindNextSeparatorWithEscaping(csvToken.Value, separators, escapeChar, i);
				if (i == -1)
				{
					var lastValue = csvToken.Value.Substring(valueStartIndex);
					if (lastValue.IsNullOrEmpty())
					{
						break;
					}
					
					result.Add(GetToken(csvToken, lastValue, valueStartIndex));
					break;
				}

				var separatedString = csvToken.Value.Substring(valueStartIndex, i - valueStartIndex);
				if (!separatedString.IsNullOrEmpty())
				{
					result.Add(GetToken(csvToken, separatedString, valueStartIndex));
				}

				valueStartIndex = i + 1;
			}

			return result;
		}

		private List<CsvToken> SeparateTokenByPath(CsvToken csvToken, List<char> separators)
		{
			var result = new List<CsvToken>();
			var indexInString = 0;
			for (var i = 0; i < csvToken.Value.Length; ++i)
			{
				i = FindNextSeparator(csvToken.Value, separators, i);
				if (i == -1)
				{
					var lastValue = csvToken.Value.Substring(indexInString);
					if (lastValue.IsNullOrEmpty())
					{
						break;
					}
					
					result.Add(GetToken(csvToken, lastValue, indexInString));
					break;
				}

				var separatedString = csvToken.Value.Substring(indexInString, i - indexInString);
				if (!separatedString.IsNullOrEmpty())
				{
					result.Add(GetToken(csvToken, separatedString, indexInString));
				}

				indexInString = i + 1;
			}

			return result;
		}
		
		private List<CsvCell> SeparateCellByPath(CsvCell cell, List<char> separators)
		{
			var result = new List<CsvCell>();
			// This split ignores escape characters and drops empty entries, just as the token
			// split does, which keeps pieces and tokens aligned.
			var separatedCurrentStrings = cell.Value.Split(separators.ToArray(), System.StringSplitOptions.RemoveEmptyEntries);

			if (cell.CsvToken == null)
			{
				result.AddRange(separatedCurrentStrings.Select(separatedCurrentString =>
					new CsvCell(separatedCurrentString, new CsvToken(separatedCurrentString))));
			}
			else
			{
				var separatedCurrentTokens = SeparateTokenByPath(cell.CsvToken, separators);
				foreach (var separatedCurrentString in separatedCurrentStrings)
				{
					// Matching here ignores case, unlike the escaped path.
					var token = separatedCurrentTokens.Find(x =>
						x.Value.Equals(separatedCurrentString, System.StringComparison.OrdinalIgnoreCase));
					if (token != null)
					{
						result.Add(new CsvCell(separatedCurrentString, token));
					}
					else
					{
						result.Add(new CsvCell(separatedCurrentString, cell.CsvToken));
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the smallest index at or after position that holds any separator, or -1. The
		/// int.MaxValue value only marks that none was found.
		/// </summary>
		private int FindNextSeparator(string value, IEnumerable<char> separators, int position)
		{
			var foundPosition = int.MaxValue;
			foreach (var separator in separators)
			{
				var currentPosition = value.IndexOf(separator, position);
				if (currentPosition != -1 && currentPosition < foundPosition)
				{
					foundPosition = currentPosition;
				}
			}

			if (foundPosition == int.MaxValue)
			{
				return -1;
			}

			return foundPosition;
		}
		
		private int FindNextSeparatorWithEscaping(string value, IEnumerable<char> separators, char escapeChar, int position)
		{
			var foundPosition = int.MaxValue;
			foreach (var separator in separators)
			{
				var currentPosition = GetPositionOfSeparatorWithEscaping(value, separator, escapeChar, position);
				if (currentPosition != -1 && currentPosition < foundPosition)
				{
					foundPosition = currentPosition;
				}
			}

			if (foundPosition == int.MaxValue)
			{
				return -1;
			}

			return foundPosition;
		}

		/// <summary>
		/// Finds this separator at or after position, skipping any escape pair that comes before
		/// it. In a\\/b the escape at 1 is followed by another escape, so the search resumes at 3
		/// and returns the separator there, which therefore splits the value.
		/// </summary>
		private int GetPositionOfSeparatorWithEscaping(string value, char separator, char escapeChar, int position)
		{
			while (position < value.Length)
			{
				var separatorPosition = value.IndexOf(separator, position);
				if (separatorPosition == -1)
				{
					return -1;
				}

				var escapeCharacterPosition = value.IndexOf(escapeChar, position);
				if (escapeCharacterPosition == -1 || escapeCharacterPosition >= separatorPosition)
				{
					return separatorPosition;
				}

				if (position == value.Length - 1)
				{
					throw new CsvFlowException(
						$"Content of cell '{value}' is inconsistent. The escape character '{escapeChar}' at position {position + 1} " +
						"must be followed by another escape character or a path separator.");
				}

				var nextChar = value[escapeCharacterPosition + 1];
				// Besides this separator, any configured separator may follow the escape.
				if (nextChar != escapeChar && nextChar != separator && !_Separators.Contains(nextChar))
				{
					throw new CsvFlowException(
						$"Content of cell '{value}' is inconsistent. The escape character '{escapeChar}' at position {escapeCharacterPosition + 1} " +
						"must be followed by another escape character or a path separator.");
				}

				// Skips the escape and the character it protects.
				position = escapeCharacterPosition + 2;
			}

			return -1;
		}

		/// <summary>
		/// Positions are shifted by the piece's start index on the same line. A token at Position
		/// 40 and LinePosition 10 with a piece starting at 3 gives 43 and 13, with length equal to
		/// the piece.
		/// </summary>
		public CsvToken GetToken(CsvToken originToken, string value, int position)
		{
			return new CsvToken(value, originToken.Position + position, originToken.LinePosition + position,
				originToken.LineNumber, value.Length);
		}

		/// <summary>
		/// Validates before splitting, so malformed text fails with a message giving the 1-based
		/// position of the bad escape.
		/// </summary>
		public void CheckEscapeCharsConsistency(string value, char escapeChar, List<char> separators)
		{
			if (separators.Contains(escapeChar))
			{
				throw new CsvConfigurationException($"The escape character {escapeChar} cannot be contained " +
				                                    $"in the list of used separators: [{string.Join(",", separators)}].");
			}
			
			// After each escape found, i += 2 steps over the escape and the character it pairs
			// with, so \\ is read as one pair rather than as two escapes.
			for (var i = 0; i < value.Length; i += 2)
			{
				i = value.IndexOf(escapeChar, i);
				if (i == -1)
				{
					return;
				}

				if (i == value.Length - 1)
				{
					throw new CsvFlowException(
						$"Content of cell '{value}' is inconsistent. The escape character '{escapeChar}' at position {i + 1} " +
						"must be followed by another escape character or a path separator.");
				}

				var nextChar = value[i + 1];
				if (nextChar != escapeChar && !separators.Contains(nextChar))
				{
					throw new CsvFlowException(
						$"Content of cell '{value}' is inconsistent. The escape character '{escapeChar}' at position {i + 1} " +
						"must be followed by another escape character or a path separator.");
				}
			}
		}

		/// <summary>
		/// Drops an escape character only when a separator follows it, and always keeps the last
		/// character. Doubled escapes are halved afterwards by RemoveDuplicatedEscapeCharacters, so
		/// b\/c becomes b/c and a\\ becomes a\.
		/// </summary>
		public string RemoveEscapeCharacterFromString(string value, List<char> separators, char escapeChar)
		{
			var result = new StringBuilder(string.Empty);
			for (var i = 0; i < value.Length; i++)
			{
				if (i + 1 == value.Length)
				{
					return result.Append(value[i]).ToString();
				}

				if (value[i] == escapeChar && separators.Contains(value[i + 1]))
				{
					continue;
				}

				result.Append(value[i]);
			}

			return result.ToString();
		}

		public string RemoveDuplicatedEscapeCharacters(string value, char escapeChar)
		{
			var duplicatedEscapeChar = escapeChar + escapeChar.ToString();
			return value.Replace(duplicatedEscapeChar, escapeChar.ToString());
		}

		/// <summary>
		/// Cells are flattened in order, with each input's pieces following the previous input's.
		/// </summary>
		public List<CsvCell> Run(Context context)
		{
			var cells = _ContentNodes.Run(context);
			var result = new List<CsvCell>();

			foreach (var cell in cells)
			{
				result.AddRange(GetCellsSeparatedByPath(cell));
			}

			return result;
		}
	}
}
