/*
 * Turns a line-oriented report into a stream of fields, returning one per call to GetNextField,
 * which skips blank lines and lines that yield nothing. A two-state machine drives it. In Header
 * state, lines become header, macro run or separator fields until a legend line with '|' at fixed
 * columns switches the state to Data, and no code switches it back. In Data state, each line is
 * tried as a separator, then as a part label or macro header, then against
 * MaskCollection.AllMasks, and otherwise becomes a section name. The reader can push a line back,
 * which is used after skipping a measurement point comment's continuation lines.
 */
using System;
using System.Globalization;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix.DataMask;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix.HolosFields
{
	public class FieldLexer
	{
		// FIELDS

		private const char SeparatorChar = '=';

		/// <summary>
		/// Columns that must each hold '|' for TestForLegend to accept a line; they match the blank
		/// gaps of MeasurementPointMask and CharacteristicMask.
		/// </summary>
		private static readonly int[] _LengendDescriptor =
			{
				3,
				16,
				19,
				30,
				41,
				49,
				57,
				65
			};

		private readonly PushBackLineReader _Reader;
		private HolosLexerState _State;

		// CONSTRUCTORS

		public FieldLexer(LineCountingReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException(nameof(reader));

			_Reader = new PushBackLineReader(reader);
		}

		// METHODS

		public IHolosField GetNextField()
		{
			IHolosField result;

			// Loops because, in Header state, a legend line or a header line with nothing after
			// its name yields null; only a null line from the reader ends the stream.
			while (true)
			{
				GeneralToken<string> currentLine = _Reader.ReadLineToken();

				if (currentLine == null)
					return null;

				if (string.IsNullOrWhiteSpace(currentLine.Value))
					continue;

				LineLexingContext context = currentLine.ToLineLexingContext();

				result = ProcessLine(context);

				if (result != null)
					break;
			}

			return result;
		}

		private IHolosField ProcessLine(LineLexingContext context)
		{
			IHolosField result = null;

			switch (_State)
			{
				case HolosLexerState.Header:
					result = ProcessHeader(context);

					break;
				case HolosLexerState.Data:
					result = ProcessData(context);

					break;
			}

			return result;
		}

		private IHolosField ProcessHeader(LineLexingContext context)
		{
			IHolosField separatorField = TryParseSeparatorField(context);

			if (separatorField != null)
				return separatorField;

			// The legend itself produces no field; the next line is read in Data state.
			if (TestForLegend(context))
			{
				_State = HolosLexerState.Data;

				return null;
			}

			return ParseHeaderField(context);
		}

		private IHolosField ProcessData(LineLexingContext context)
		{
			IHolosField separatorField = TryParseSeparatorField(context);

			if (separatorField != null)
				return separatorField;

			IHolosField headerField = TryParsePartNameOrMacroHeaderField(context);

			if (headerField != null)
				return headerField;

			IHolosField dataMask = TryParseDataEntry(context);

			if (dataMask != null)
				return dataMask;

			// Any line that matches nothing else becomes a section name, so ProcessData never
			// returns null.
			context.Trim();

			return new SectionNameField(context.ToGeneralToken());
		}

		/// <summary>
		/// Any number in invariant culture counts, with sign, decimal point and group separators
		/// allowed, e.g. "0.05" or "-1,200.5"; empty or other text does not.
		/// </summary>
		private static bool IsExceedance(GeneralToken<string> fieldValue)
		{
			return double.TryParse(fieldValue.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out double _);
		}

		private IHolosField TryParseDataEntry(LineLexingContext context)
		{
			// Pushed so that a miss can restore the view with PopView before returning null.
			context.PushView();

			DataEntry result = MaskAlgorithms.ParseDataEntry(MaskCollection.AllMasks, context);

			if (result != null)
			{
				EnumMaskIdentifiers identifier = result.Ident;

				switch (identifier)
				{
					case EnumMaskIdentifiers.MeasurementPointMaskIdent:
					{
						// ParseCharName splits off the name and moves the context past it; a ':'
						// after the name starts a comment.
						LineLexingContext fieldContext = result.FieldValues[1].ToLineLexingContext();
						GeneralToken<string> charNameToken = ParseCharName(fieldContext);
						int commentIndex = fieldContext.IndexOf(':');

						if (commentIndex > -1)
						{
							// commentIndex becomes the first non-blank position after the colon,
							// then a line column once the view's line position is added. Following
							// lines that are blank up to that column count as comment
							// continuations and are read and dropped.
							commentIndex = fieldContext.TrimStartIndex(commentIndex + 1);
							commentIndex = commentIndex + fieldContext.GetLinePosition();
							GeneralToken<string> line;

							do
							{
								line = _Reader.ReadLineToken();
							} while (line != null && IsIndented(line, commentIndex));

							// The first line that is not a continuation, or null at end of input,
							// is pushed back so that the next GetNextField call reads it.
							_Reader.PushBackLineToken(line);
						}

						return
							new MeasurementPointField(result.FieldValues[0],
								charNameToken);
					}
					case EnumMaskIdentifiers.CharacteristicMaskIdent:
					case EnumMaskIdentifiers.BrokenCharacteristicMaskIdent:
					case EnumMaskIdentifiers.CharacteristicWithFourDecimalPlacesMaskIdent:
					{
						// The last field holds either an exceedance or a tendency: a number goes
						// to Exceedance and Tendency gets GeneralToken.Default, and anything else
						// goes the other way round. Field value 0 is not passed on.
						bool hasExceedance = IsExceedance(result.FieldValues[7]);

						return new MeasurementCoordinateField(
							result.FieldValues[1],
							result.FieldValues[2],
							result.FieldValues[3],
							result.FieldValues[4],
							result.FieldValues[5],
							result.FieldValues[6],
							hasExceedance ? result.FieldValues[7] : GeneralToken<string>.Default,
							hasExceedance ? GeneralToken<string>.Default : result.FieldValues[7]);
					}
				}
			}

			context.PopView();

			return null;
		}

		/// <summary>
		/// Depth is an absolute column: the line must be at least that long, with only whitespace
		/// before that column. Depth 20 needs 20 leading blanks, and a shorter line, such as an
		/// empty one, ends the comment.
		/// </summary>
		private static bool IsIndented(GeneralToken<string> nextLine, int depth)
		{
			if (nextLine.Value == null || nextLine.Value.Length < depth)
				return false;

			for (int index = 0; index < depth; index++)
				if (!char.IsWhiteSpace(nextLine.Value, index))
					return false;

			return true;
		}

		private static IHolosField TryParseSeparatorField(LineLexingContext context)
		{
			context.PushView();
			context.TrimLeft();

			if (context.IsEmpty())
			{
				context.PopView();

				return null;
			}

			// Counts leading '='; the line is a separator only if there is at least one '=' and
			// nothing but whitespace after them, e.g. "=====" but not "== x".
			int index = 0;

			for (; index < context.GetLength(); index++)
				if (context[index] != SeparatorChar)
					break;

			if (index != 0)
			{
				context.MoveStartIndex(index);
				context.Trim();

				if (context.IsEmpty())
					return new SeparatorField();
			}

			context.PopView();

			return null;
		}

		private static IHolosField ParseHeaderField(LineLexingContext context)
		{
			// The name runs up to the first ':' with trailing blanks cut. Without a colon it takes
			// the whole line, the rest is blank, and the line yields null and is skipped.
			GeneralToken<string> headerName = ConsumeHeaderName(context);

			context.TrimLeft();

			if (context.IsEmpty())
				return null;

			if (context[0] != ':')
				return new ErrorField(
					$"Unexpected character '{context[0]}'; expected ':'", context.GetLineNumber(), context.GetLinePosition());

			context.MoveStartIndex(1);

			// A macro run header carries three whitespace-separated tokens after the colon, read
			// in order as identifier, date and time; other headers keep the rest of the line as
			// one value.
			if (headerName.Value == "Makroablauf")
			{
				GeneralToken<string> macroIdent = context.ConsumeStringToWhitespace();
				context.TrimLeft();

				GeneralToken<string> macroDate = context.ConsumeStringToWhitespace();
				context.TrimLeft();

				GeneralToken<string> macroTime = context.ConsumeStringToWhitespace();

				return new MacroRunField(headerName, macroIdent, macroDate, macroTime);
			}

			GeneralToken<string> value = context.ConsumeStringToEnd();

			return new HeaderField(headerName, value);
		}

		/// <summary>
		/// In Data state, a name followed by ':' and nothing else is a part label, e.g. "Part 7:".
		/// If text follows the colon, the view is restored, so the masks and the section-name
		/// fallback see the whole line.
		/// </summary>
		private static IHolosField TryParsePartNameOrMacroHeaderField(LineLexingContext context)
		{
			context.PushView();
			GeneralToken<string> headerName = ConsumeHeaderName(context);
			context.TrimLeft();

			if (context.IsEmpty() || context[0] != ':')
			{
				context.PopView();

				return null;
			}

			context.MoveStartIndex(1);

			if (headerName.Value == "Makroablauf")
			{
				GeneralToken<string> macroIdent = context.ConsumeStringToWhitespace();
				context.TrimLeft();

				GeneralToken<string> macroDate = context.ConsumeStringToWhitespace();
				context.TrimLeft();

				GeneralToken<string> macroTime = context.ConsumeStringToWhitespace();

				return new MacroRunField(headerName, macroIdent, macroDate, macroTime);
			}

			context.Trim();

			if (!context.IsEmpty())
			{
				context.PopView();

				return null;
			}

			return new PartLabelField(headerName);
		}

		private static bool TestForLegend(LineLexingContext context)
		{
			// Reads the whole base line, not the current view, so the descriptor columns are
			// absolute.
			string baseString = context.GetBaseString();

			foreach (int descriptorPoint in _LengendDescriptor)
			{
				if (descriptorPoint < 0 || baseString.Length <= descriptorPoint || baseString[descriptorPoint] != '|')
					return false;
			}

			return true;
		}

		private static GeneralToken<string> ConsumeHeaderName(LineLexingContext context)
		{
			context.TrimLeft();

			int index = 0;

			for (; index < context.GetLength(); index++)
				if (context[index] == ':')
					break;

			index = context.TrimEndIndex(index);

			GeneralToken<string> headerName = context.CreateSubstringToken(0, index);

			context.MoveStartIndex(index);

			return headerName;
		}

		private static GeneralToken<string> ParseCharName(LineLexingContext context)
		{
			bool hasLastSpace = false;
			int lastMatchStart = -1;

			for (int index = 0; index < context.GetLength(); index++)
			{
				if (char.IsWhiteSpace(context[index]))
				{
					if (hasLastSpace)
					{
						lastMatchStart = index - 1;

						break;
					}

					hasLastSpace = true;

					continue;
				}

				hasLastSpace = false;
			}

			int end = lastMatchStart > -1 ? lastMatchStart : context.GetLength();

			if (end > 1)
			{
				if (context[end - 1] == 'I' || context[end - 1] == 'A')
				{
					if (char.IsWhiteSpace(context[end - 2]))
						lastMatchStart = end - 2;
				}
				else if (end > 2)
				{
					bool twoCharCheck1 = context[end - 2] == 'M' && context[end - 1] == 'P';
					bool twoCharChceck2 = context[end - 2] == 'C' && context[end - 1] == 'P';

					if (twoCharCheck1 || twoCharChceck2)
						if (char.IsWhiteSpace(context[end - 3]))
							lastMatchStart = end - 3;
				}
			}

			if (lastMatchStart < 0)
				lastMatchStart = context.GetLength();

			GeneralToken<string> charName = context.CreateSubstringToken(0, lastMatchStart);

			context.MoveStartIndex(lastMatchStart);

			return charName;
		}

		// Nested Types

		private enum HolosLexerState
		{
			Header,
			Data
		}
	}
}
