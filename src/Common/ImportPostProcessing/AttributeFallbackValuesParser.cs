/*
 * Parses a semicolon-separated list of definitions of the form K<key>=value or
 * K<key>.K<column>=value into a map from attribute key to value. The text is split at semicolons
 * outside double quotes, and each piece is trimmed and parsed on its own. A malformed piece is
 * skipped with an error added to LogEntries, and parsing goes on with the next piece. A plain key
 * maps to the string value, while a column key maps to a nested dictionary from column key to
 * value. The dictionary and the log persist on the instance across calls.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing
{
	#region

	#endregion

	public class AttributeFallbackValuesParser
	{
		#region Constructors

		public AttributeFallbackValuesParser()
		{
			_FallbackValues = new Dictionary<ushort, object>();
			LogEntries = new List<LogEntry>();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Error positions in these messages are one-based absolute positions in the parsed text.
		/// </summary>
		public List<LogEntry> LogEntries { get; }

		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// partPath only appears in log messages, and null or empty gets a fixed label. The method
		/// returns the instance's own dictionary. Example: K1001=abc; K1002.K3="x;y" gives
		/// {1001:"abc", 1002:{3:"x;y"}}.
		/// </summary>
		public Dictionary<ushort, object> ParseFallbackValues(string valuesString, string partPath)
		{
			_PartPath = partPath.IsNullOrEmpty() ? "Programm-ID" : partPath;
			var context = CompleteGeneralTokenProvider.Instance.Create(valuesString).ToLineLexingContext();
			_ValueParts = GetValueParts(context);
			foreach (var valuePart in _ValueParts)
			{
				ParseValuePart(valuePart);
			}
			return _FallbackValues;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Scans forward to the first ';'. On a '"' with a closing quote found, it jumps to that
		/// quote so semicolons inside quotes are skipped. A quote with no closing match is treated
		/// as an ordinary character. The context ends up on the semicolon, not past it. Without a
		/// semicolon, the whole rest is consumed.
		/// </summary>
		private GeneralToken<string> ConsumeStringToSemicolon(LineLexingContext context)
		{
			unchecked
			{
				//find matching string end
				int endIndex;
				for (endIndex = 0; endIndex < context.GetLength(); endIndex++)
				{
					if (context[endIndex] == '"')
					{
						var quotationMarkIndex = context.FindClosingQuote('"', endIndex);
						if (quotationMarkIndex >= 0)
						{
							endIndex = quotationMarkIndex;
						}
					}

					if (context[endIndex] == ';')
					{
						break;
					}
				}

				var originalPosition = context.GetAbsolutePosition();
				var originalLinePosition = context.GetLinePosition();
				var part = context.Substring(0, endIndex);
				context.MoveStartIndex(endIndex);

				return context.TokenProvider.Create(originalPosition, context.GetLineNumber(), endIndex, originalLinePosition, part);
			}
		}

		/// <summary>
		/// Requires a leading 'K'. The key runs until '.', '=', whitespace or the end, and the
		/// returned token holds the text without the 'K'. Example: "K1001 =x" returns "1001" and
		/// leaves the context at " =x". On a missing 'K' it logs an error and returns null.
		/// </summary>
		private GeneralToken<string> GetAttributeKey(LineLexingContext context)
		{
			if (context[0] != 'K')
			{
				LogEntries.Add(new LogEntry(LogState.Error, string.Format("The character 'K' was not found at the beginning of a new fallback value definition in attribute K1513 at position {0} of part:\n'{1}'", context.GetAbsolutePosition() + 1, _PartPath)));
				return null;
			}

			unchecked
			{
				var endIndex = 1;
				for (; endIndex < context.GetLength(); endIndex++)
				{
					if (context[endIndex] == '.' || context[endIndex] == '=' || char.IsWhiteSpace(context[endIndex]))
					{
						break;
					}
				}

				var originalPosition = context.GetAbsolutePosition();
				var originalLinePosition = context.GetLinePosition();
				var attributeKeyString = context.Substring(1, endIndex - 1);
				context.MoveStartIndex(endIndex);

				return context.TokenProvider.Create(originalPosition, context.GetLineNumber(), endIndex - 1, originalLinePosition, attributeKeyString);
			}
		}

		/// <summary>
		/// Called with the context on the '.' and requires ".K" there. The column key stops only at
		/// '=', whitespace or the end.
		/// </summary>
		private GeneralToken<string> GetCatalogColumnKey(LineLexingContext context)
		{
			if (context.GetLength() < 2 || context[1] != 'K')
			{
				LogEntries.Add(new LogEntry(LogState.Error, string.Format("The character 'K' was not found for the catalog column key of a new fallback value definition in attribute K1513 at position {0} of part:\n'{1}'", context.GetAbsolutePosition() + 1, _PartPath)));
				return null;
			}

			unchecked
			{
				var endIndex = 2;
				for (; endIndex < context.GetLength(); endIndex++)
				{
					if (context[endIndex] == '=' || char.IsWhiteSpace(context[endIndex]))
					{
						break;
					}
				}

				var originalPosition = context.GetAbsolutePosition();
				var originalLinePosition = context.GetLinePosition();
				var catalogColumnKeyString = context.Substring(2, endIndex - 2);
				context.MoveStartIndex(endIndex);

				return context.TokenProvider.Create(originalPosition, context.GetLineNumber(), endIndex - 2, originalLinePosition, catalogColumnKeyString);
			}
		}

		/// <summary>
		/// A value starting with '"' must end with '"'. Then both quotes are stripped and doubled
		/// quotes become one, so "a""b" gives a"b. A lone '"' counts as unclosed. An unquoted value
		/// is taken verbatim.
		/// </summary>
		private GeneralToken<string> GetFallbackValue(LineLexingContext context)
		{
			var isQuotedString = false;
			if (context[0] == '"')
			{
				if (context.GetLength() > 1 && context[context.GetLength() - 1] == '"')
				{
					isQuotedString = true;
				}
				else
				{
					LogEntries.Add(new LogEntry(LogState.Error, string.Format("The closing quote for a fallback value is missing in attribute K1513 at position {0} of the part:\n'{1}'", context.GetAbsolutePosition() + 1, _PartPath)));
					return null;
				}
			}

			var value = isQuotedString ? context.Substring(1, context.GetLength() - 2).Replace("\"\"", "\"") : context.ToString();

			return context.TokenProvider.Create(value);
		}

		/// <summary>
		/// Each loop consumes one piece and then skips its semicolon. Empty pieces from ";;" are
		/// kept here and later ignored by ParseValuePart. A trailing semicolon leaves nothing more
		/// to read, so no final empty piece is added.
		/// </summary>
		private List<GeneralToken<string>> GetValueParts(LineLexingContext context)
		{
			var valueParts = new List<GeneralToken<string>>();
			while (context.GetLength() != 0)
			{
				var valuePart = ConsumeStringToSemicolon(context);

				if (!context.IsEmpty())
				{
					context.MoveStartIndex(1);
				}

				valueParts.Add(valuePart);
			}
			return valueParts;
		}

		private void ParseValuePart(GeneralToken<string> token)
		{
			// For Attributes with catalogue references
			var hasCatalogColumnKey = false;

			var attributeKey = default(ushort);
			var catalogColumnKey = default(ushort);

			var context = token.ToLineLexingContext();
			context.TrimLeft();
			if (context.GetLength() <= 0)
			{
				return;
			}
			var attributeKeyToken = GetAttributeKey(context);
			if (attributeKeyToken == null)
			{
				return;
			}
			if (!ushort.TryParse(attributeKeyToken.ToString(), out attributeKey))
			{
				LogEntries.Add(new LogEntry(LogState.Error, string.Format("The attribute key for a fallback value could not be parsed to an integer value defined in attribute K1513 at position {0} of the part:\n'{1}'", attributeKeyToken.Position + 1, _PartPath)));
				return;
			}

			context.TrimLeft();
			// A key with nothing after it, such as "K1001", is ignored without any log entry.
			if (context.GetLength() <= 0)
			{
				return;
			}

			// If we have an attribute with catalogue reference
			if (context[0] == '.')
			{
				var catalogColumnKeyToken = GetCatalogColumnKey(context);
				if (catalogColumnKeyToken == null)
				{
					return;
				}
				if (!ushort.TryParse(catalogColumnKeyToken.ToString(), out catalogColumnKey))
				{
					LogEntries.Add(new LogEntry(LogState.Error, string.Format("The catalog column key for a fallback value could not be parsed to an integer value defined in attribute K1513 at position {0} of the part:\n'{1}'", catalogColumnKeyToken.Position + 1, _PartPath)));
					return;
				}

				hasCatalogColumnKey = true;
			}

			context.TrimLeft();
			if (context.GetLength() <= 0)
			{
				return;
			}

			if (context[0] != '=')
			{
				LogEntries.Add(new LogEntry(LogState.Error, string.Format("The equal sign '=' is missing in the definition of a fallback value in attribute K1513 at position {0} of the part:\n'{1}'", context.GetAbsolutePosition() + 1, _PartPath)));
				return;
			}
			context.MoveStartIndex(1);
			// Trimming both ends is needed so that a quoted value's closing quote is the last
			// character checked in GetFallbackValue.
			context.Trim();

			if (context.GetLength() <= 0)
			{
				return;
			}

			var fallbackValueToken = GetFallbackValue(context);
			if (fallbackValueToken == null)
			{
				return;
			}

			var fallbackValue = fallbackValueToken.ToString();

			if (!hasCatalogColumnKey)
			{
				// A plain value replaces whatever the key held, including a column dictionary from
				// an earlier piece.
				_FallbackValues[attributeKey] = fallbackValue;
			}
			else
			{
				// Column values merge into an existing dictionary, but a plain string held under
				// the key is replaced. Example: K5=a;K5.K2=b;K5.K3=c gives {5:{2:"b",3:"c"}}.
				if (_FallbackValues.TryGetValue(attributeKey, out object currentDictObject))
				{
					if (currentDictObject is Dictionary<ushort, object> catEntryDict)
					{
						catEntryDict[catalogColumnKey] = fallbackValue;
					}
					else
					{
						_FallbackValues[attributeKey] = new Dictionary<ushort, object>() { { catalogColumnKey, fallbackValue } };
					}
				}
				else
				{
					_FallbackValues[attributeKey] = new Dictionary<ushort, object>() { { catalogColumnKey, fallbackValue } };
				}
			}
		}

		#endregion

		#region Fields

		private readonly Dictionary<ushort, object> _FallbackValues;
		private string _PartPath;

		private List<GeneralToken<string>> _ValueParts;

		#endregion
	}
}
