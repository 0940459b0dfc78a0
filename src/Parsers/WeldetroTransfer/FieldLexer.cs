using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree.Fields;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer
{
  /// <summary>
  /// The next token stream composed of lines separated by newlines, spaces, slashs, and comas into their delimited components.
  /// </summary>
  public class FieldLexer
  {
    #region Fields

    /// <summary>
    /// Every line that stars with the letter k is a standardized field.
    /// </summary>
    private const char KValuePrefix = 'K';

    /// <summary>
    /// This symbol is the prefix for a an index parameter in a k value line.
    /// </summary>
    private const char IndexPrefix = '/';

    /// <summary>
    /// This symbol is the delimitar for a mutli attribute value.
    /// </summary>
    private const char CharacteristicAttributeValueListDelimiter = '\u000F';

    /// <summary>
    /// This symbol is the delimitar for multi element values inside multi attribute values.
    /// </summary>
    private const char MeasurementAttributeValueListDelimiter = '\u0014';

    /// <summary>
    /// Upper limit for measurement value occurrence k-codes.
    /// </summary>
    private const int MeasurementValueDataKeyUpperLimit = 999;

    /// <summary>
    /// Upper limit for part data k-codes.
    /// </summary>
    private const int PartDataKeyUpperLimit = 1999;

    /// <summary>
    /// Upper limit for characteristic data k-codes.
    /// </summary>
    private const int CharacteristicDataKeyUpperLimit = 2999;

    /// <summary>
    /// Upper limit for inspection plan data k-codes.
    /// </summary>
    private const int InspectionPlanDataUpperLimit = 3999;

    /// <summary>
    /// Upper limit for catalogue definition k-codes.
    /// </summary>
    private const int CatalogueDefinitionsUpperLimit = 4999;

    /// <summary>
    /// Upper limit for group data k-codes.
    /// </summary>
    private const int GroupDataKeyUpperLimit = 5099;

    /// <summary>
    /// Upper limit for structure definition k-codes.
    /// </summary>
    private const int StructureDefinitionKeyUpperLimit = 5999;

    /// <summary>
    /// Upper limit for reserved k-codes.
    /// </summary>
    private const int Reserved1KeyUpperLimit = 7999;

    /// <summary>
    /// Upper limit for quality control chart k-codes.
    /// </summary>
    private const int QualityControlChartsKeyUpperLimit = 8999;

    /// <summary>
    /// Upper limit for additional data k-codes.
    /// </summary>
    private const int AdditionalDataKeyUpperLimit = 9999;

    /// <summary>
    /// The line reader of the stream containing the lines.
    /// </summary>
    private readonly LineCountingReader _Reader;

    /// <summary>
    /// The import log.
    /// </summary>
    private readonly ImportLog _ImportLog;

    #endregion

    #region Init

    /// <summary>
    /// Initializes a fields lexer.
    /// </summary>
    /// <param name="reader">The stream reader.</param>
    /// <param name="importLog">The import log.</param>
    /// <exception cref="ArgumentNullException">Thrown when a reader is not supplied</exception>
    public FieldLexer(LineCountingReader reader, ImportLog importLog = null)
    {
      // A missing reader is rejected up front because every field read depends on it, while a
      // missing log falls back to a default one so logging calls never need a null check.
      if (reader == null)
        throw new ArgumentNullException(nameof(reader));

      _Reader = reader;
      _ImportLog = importLog ?? new ImportLog(ImportLogType.MehiAndLog);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Reads the next line.
    /// </summary>
    /// <returns>The tokenized values of that line, or a null if the end of the stream has been reached.</returns>
    public IWeldetroField GetNextField()
    {
      GeneralToken<string> sourceLineToken;

      // Blank and whitespace-only lines are skipped here, so ProcessLine can always index the
      // first character without a length check.
      do
      {
        sourceLineToken = _Reader.ReadLineToken();
        if (sourceLineToken == null)
          return null;
      } while (string.IsNullOrWhiteSpace(sourceLineToken.Value));

      return ProcessLine(sourceLineToken);
    }

    /// <summary>
    /// Turns a single non empty line into a field.
    /// </summary>
    /// <param name="sourceLine">The source line of the weldetro transfer.</param>
    /// <returns>The field represented by the line.</returns>
    private IWeldetroField ProcessLine(GeneralToken<string> sourceLine)
    {
      int charPos = 0;
      GeneralToken<ushort> kValue;

      // Lines without the K prefix are not an error; they fall through to the multi-characteristic
      // measurement parsing at the end of this method.
      if (sourceLine.Value[0] == KValuePrefix)
      {
        charPos++;

        //Try read the int associated with the k-value. This also advances the char index past the k-value.
        if (!TryParseUShort(sourceLine, ref charPos, out kValue))
        {
          // A prefix with no number or one above 65535 cannot be routed to any range, so the whole
          // line is dropped as an error field.
          _ImportLog.AppendStandardFormatedLogItem(LogState.Error, ResourceHelper.Get<FieldLexer>("FieldIgnoredPreviousError"), sourceLine.Line + 1);
          return new ErrorField();
        }

        //Characteristic, measurement, and setup elements.
        if (kValue.Value <= MeasurementValueDataKeyUpperLimit)
        {
          // The range checks below rely on ascending order: each test only applies because all
          // smaller key ranges have already returned. Within the lowest range, 100, 101 and 999
          // are header keys and are handled apart from measurement values.
          if (kValue.Value == 100 || kValue.Value == 101 || kValue.Value == MeasurementValueDataKeyUpperLimit)
            return ParseHeaderField(kValue, sourceLine, ref charPos);

          return ParseMeasurementDataField(kValue, sourceLine, charPos);
        }

        //Part elements
        if (kValue.Value <= PartDataKeyUpperLimit)
          return ParsePartDataField(kValue, sourceLine, ref charPos);

        //Characteristic elements
        if (kValue.Value <= CharacteristicDataKeyUpperLimit)
          return ParseCharacteristicDataField(kValue, sourceLine, ref charPos);

        //Inspection plan data elements
        if (kValue.Value <= InspectionPlanDataUpperLimit)
          return new IgnoredField();

        //Catalogue definition elements
        if (kValue.Value <= CatalogueDefinitionsUpperLimit)
          return new IgnoredField();

        //Group elements
        if (kValue.Value <= GroupDataKeyUpperLimit)
          return ParseGroupDataField(kValue, sourceLine, charPos);

        //Structure elements
        if (kValue.Value <= StructureDefinitionKeyUpperLimit)
          return ParseStructureDefinitionField(kValue, sourceLine, charPos);

        //Reserved elements
        if (kValue.Value <= Reserved1KeyUpperLimit)
        {
          // Keys in the reserved range are warned about, whereas inspection plan, catalogue and
          // control chart keys are ignored silently.
          _ImportLog.AppendStandardFormatedLogItem(LogState.Warning, ResourceHelper.Format<FieldLexer>("UnknownKValueWarning", kValue.Value), kValue.Line + 1, kValue.LinePosition + 1);
          return new IgnoredField();
        }

        //Quality control chart elements
        if (kValue.Value <= QualityControlChartsKeyUpperLimit)
          return new IgnoredField();

        //Additional data declarations
        _ImportLog.AppendStandardFormatedLogItem(LogState.Warning, ResourceHelper.Format<FieldLexer>("UnknownKValueWarning", kValue.Value), kValue.Line + 1, kValue.LinePosition + 1);
        // Everything above 8999 lands here, including values above 9999 up to the ushort limit,
        // because no upper check on the additional data limit is made.
        return new IgnoredField();
      }

      //Measurement data, multiple characteristic measurement series.

      var attributeValues = new List<GeneralToken<string>>();
      // Each entry holds the sub-values of one characteristic, in the same order as the
      // characteristic delimited values on the line.
      var subAttributeValues = new List<List<GeneralToken<string>>>();

      ParseStringList(sourceLine, ref charPos, CharacteristicAttributeValueListDelimiter, out attributeValues);

      foreach (GeneralToken<string> attributeValue in attributeValues)
      {
        //Reset char pos on every element, because its already inside a token.
        int attributeValueCharPos = 0;
        List<GeneralToken<string>> subAttributeToken;

        // Positions in the sub-tokens are relative to the attribute token, since
        // ParseStringListElement adds the token's own offsets.
        ParseStringList(attributeValue, ref attributeValueCharPos, MeasurementAttributeValueListDelimiter, out subAttributeToken);

        subAttributeValues.Add(subAttributeToken);
      }

      return new MultiMeasurementDataField(subAttributeValues, sourceLine.Line);
    }

    /// <summary>
    /// Parses a k value for measurement data.
    /// </summary>
    /// <param name="kValue">The value of the measurement k-value.</param>
    /// <param name="sourceLine">The source line og the weldetro transfer.</param>
    /// <param name="position">The character position</param>
    /// <returns></returns>
    private IWeldetroField ParseMeasurementDataField(GeneralToken<ushort> kValue, GeneralToken<string> sourceLine, int position)
    {
      GeneralToken<int> characteristicIndex;
      GeneralToken<int> measurementIndex;
      GeneralToken<string> attributeValue;

      // The indexes are read in order: the first slash index is the characteristic, a second one
      // the measurement. A line with only one index gives a characteristic index and no
      // measurement index.
      if (!TryParseOptionalIndex(sourceLine, ref position, out characteristicIndex))
        return new ErrorField();

      if (!TryParseOptionalIndex(sourceLine, ref position, out measurementIndex))
        return new ErrorField();

      ProcessWhiteSpace(sourceLine, ref position);

      //No measurement and characteristic index means that the value contains an element path.
      if (characteristicIndex == null)
      {
        List<GeneralToken<string>> attributeValues;
        ParseStringList(sourceLine, ref position, CharacteristicAttributeValueListDelimiter, out attributeValues);

        return new MultiCharacteristicCurrentMeasurementDataField(kValue, attributeValues);
      }

      //No measurement index means that it is for that specific index.
      ParseStringListElement(sourceLine, ref position, null, out attributeValue);

      if (measurementIndex == null)
      {
        return new CharacteristicCurrentMeasurementDataField(kValue, characteristicIndex, attributeValue);
      }

      return new CharacteristicMeasurementDataField(kValue, characteristicIndex, measurementIndex, attributeValue);
    }

    /// <summary>
    /// Parses a k value for group data
    /// </summary>
    /// <param name="kValue">The value of the group k-value.</param>
    /// <param name="sourceLine">The source line og the weldetro transfer.</param>
    /// <param name="position">The character position</param>
    /// <returns></returns>
    private IWeldetroField ParseGroupDataField(GeneralToken<ushort> kValue, GeneralToken<string> sourceLine, int position)
    {
      GeneralToken<int> groupIndex;
      GeneralToken<string> attributeValue;

      // The group index is optional; a missing index passes null through to the field rather than
      // failing.
      if (!TryParseOptionalIndex(sourceLine, ref position, out groupIndex))
        return new ErrorField();

      ProcessWhiteSpace(sourceLine, ref position);

      ParseStringListElement(sourceLine, ref position, null, out attributeValue);

      return new GroupDataField(kValue, groupIndex, attributeValue);
    }

    /// <summary>
    /// Parses a k value for a structure definition.
    /// </summary>
    /// <param name="kValue">The value of the structure k-value.</param>
    /// <param name="sourceLine">The source line og the weldetro transfer.</param>
    /// <param name="position">The character position</param>
    /// <returns></returns>
    private IWeldetroField ParseStructureDefinitionField(GeneralToken<ushort> kValue, GeneralToken<string> sourceLine, int position)
    {
      GeneralToken<int> indexLevel;
      GeneralToken<int> indexPosition;

      if (!TryParseOptionalIndex(sourceLine, ref position, out indexLevel))
        return new ErrorField();

      //Structure element declaration must contain a level index
      if (indexLevel == null)
      {
        _ImportLog.AppendStandardFormatedLogItem(LogState.Error, ResourceHelper.Get<FieldLexer>("StructureMissingIndex"), sourceLine.Line + 1);
        return new ErrorField();
      }

      ProcessWhiteSpace(sourceLine, ref position);

      //There must be a structure element, no array accepted.
      if (!TryParseInt(sourceLine, ref position, out indexPosition))
      {
        _ImportLog.AppendStandardFormatedLogItem(LogState.Error, ResourceHelper.Get<FieldLexer>("StructureMissingArgument"), sourceLine.Line + 1);
        return new ErrorField();
      }

      ProcessWhiteSpace(sourceLine, ref position);

      // Extra text after the integer only raises a warning; the field is still built from the
      // parsed values.
      if (position != sourceLine.Value.Length)
      {
        _ImportLog.AppendStandardFormatedLogItem(LogState.Warning, ResourceHelper.Get<FieldLexer>("ExpectedEndOfLineWarning"), sourceLine.Line + 1);
      }

      //Determine the type of structure association this is based on the k code.
      switch (kValue.Value)
      {
        case 5101:
          return new StructureDefinitionField(indexLevel, indexPosition, WeldetroElementIndexType.Part);
        case 5102:
          return new StructureDefinitionField(indexLevel, indexPosition, WeldetroElementIndexType.Characteristic);
        case 5103:
          return new StructureDefinitionField(indexLevel, indexPosition, WeldetroElementIndexType.Node);
        case 5111:
          return new ElementDefinitionField(indexLevel, indexPosition, WeldetroElementType.Part);
        case 5112:
          return new ElementDefinitionField(indexLevel, indexPosition, WeldetroElementType.Characteristic);
        case 5113:
          return new ElementDefinitionField(indexLevel, indexPosition, WeldetroElementType.Group);
        default:
          _ImportLog.AppendStandardFormatedLogItem(LogState.Warning, ResourceHelper.Format<FieldLexer>("UnknownStructureDefinitionKValueWarning", kValue.Value), sourceLine.Line + 1);
          return new ErrorField();
      }
    }

    /// <summary>
    /// Parsed a k value from the general document context.
    /// </summary>
    /// <param name="kValue">The value of the header k-value.</param>
    /// <param name="sourceLine">The source line og the weldetro transfer.</param>
    /// <param name="position">The character position</param>
    /// <returns></returns>
    private IWeldetroField ParseHeaderField(GeneralToken<ushort> kValue, GeneralToken<string> sourceLine, ref int position)
    {
      switch (kValue.Value)
      {
        case 100:
          // For key 100 the value is read as a count, for example a line "K100 25" yields a count
          // of 25.
          ProcessWhiteSpace(sourceLine, ref position);

          GeneralToken<int> charcount;
          if (TryParseInt(sourceLine, ref position, out charcount))
          {
            return new CharCountField(charcount);
          }

          _ImportLog.AppendStandardFormatedLogItem(LogState.Error, ResourceHelper.Get<FieldLexer>("FieldIgnoredPreviousError"), sourceLine.Line + 1);
          return new ErrorField();
        case 101:
        // This matches MeasurementValueDataKeyUpperLimit, which is the value routed here by
        // ProcessLine.
        case 999:
          return new IgnoredField();
        default:
          _ImportLog.AppendStandardFormatedLogItem(LogState.Warning, ResourceHelper.Format<FieldLexer>("UnknownHeaderField", kValue.Value), sourceLine.Line + 1);
          return new ErrorField();
      }
    }

    /// <summary>
    /// Parsed a k value from the part context.
    /// </summary>
    /// <param name="kValue">The value of the part k-value.</param>
    /// <param name="sourceLine">The source line og the weldetro transfer.</param>
    /// <param name="position">The character position</param>
    /// <returns></returns>
    private IWeldetroField ParsePartDataField(GeneralToken<ushort> kValue, GeneralToken<string> sourceLine, ref int position)
    {
      GeneralToken<int> arrayIndex;
      GeneralToken<string> partName;

      if (!TryParseOptionalIndex(sourceLine, ref position, out arrayIndex))
        return new ErrorField();

      ProcessWhiteSpace(sourceLine, ref position);

      ParseStringListElement(sourceLine, ref position, null, out partName);

      return new PartDataField(kValue, arrayIndex, partName);
    }

    /// <summary>
    /// Parsed a k value from the characteristic context.
    /// </summary>
    /// <param name="kValue">The value of the characteristic k-value.</param>
    /// <param name="sourceLine">The source line og the weldetro transfer.</param>
    /// <param name="position">The character position</param>
    /// <returns></returns>
    private IWeldetroField ParseCharacteristicDataField(GeneralToken<ushort> kValue, GeneralToken<string> sourceLine, ref int position)
    {
      GeneralToken<int> arrayIndex;
      GeneralToken<string> characteristicName;

      if (!TryParseOptionalIndex(sourceLine, ref position, out arrayIndex))
        return new ErrorField();

      ProcessWhiteSpace(sourceLine, ref position);

      // With an index the value belongs to one characteristic; without it the line carries one
      // value per characteristic.
      if (arrayIndex != null)
      {
        ParseStringListElement(sourceLine, ref position, null, out characteristicName);

        return new CharacteristicDataField(kValue, arrayIndex, characteristicName);
      }

      List<GeneralToken<string>> characteristicNames;
      ParseStringList(sourceLine, ref position, CharacteristicAttributeValueListDelimiter, out characteristicNames);

      return new MultiCharacteristicDataField(kValue, characteristicNames);
    }

    /// <summary>
    /// Tries to parse an index.
    /// </summary>
    /// <param name="sourceLine">The line to search against.</param>
    /// <param name="position">The position in the line.</param>
    /// <param name="result">The parsed index.</param>
    /// <returns>A boolean value indicating if the parser parsed the next character to be an index.</returns>
    private bool TryParseOptionalIndex(GeneralToken<string> sourceLine, ref int position, out GeneralToken<int> result)
    {
      result = null;

      // A missing slash is not a failure: it returns true with a null result and leaves the
      // position unchanged.
      if (position >= sourceLine.Value.Length || sourceLine.Value[position] != IndexPrefix)
        return true;

      int charPos = position + 1;
      // A separate cursor is used so that position only advances once the index is fully parsed.
      if (!TryParseInt(sourceLine, ref charPos, out result))
      {
        _ImportLog.AppendStandardFormatedLogItem(LogState.Error, ResourceHelper.Get<FieldLexer>("FieldIgnoredPreviousError"), sourceLine.Line + 1);
        return false;
      }

      position = charPos;
      return true;
    }

    /// <summary>
    /// Advances the parsing position until the next non whitespace character.
    /// </summary>
    /// <param name="sourceLine">The line to search against.</param>
    /// <param name="position">The position in the line.</param>
    private void ProcessWhiteSpace(GeneralToken<string> sourceLine, ref int position)
    {
      while (position < sourceLine.Value.Length && char.IsWhiteSpace(sourceLine.Value, position))
      {
        position++;
      }
    }

    /// <summary>
    /// Parses an iteration of all string values between two delimiters.
    /// </summary>
    /// <param name="sourceLine">The line to search against.</param>
    /// <param name="position">The position in the line.</param>
    /// <param name="delimiter">The character to delimit the list on. If null the rest of the string will be taken.</param>
    /// <param name="attributeValues">The parsed values.</param>
    private void ParseStringList(GeneralToken<string> sourceLine, ref int position, char? delimiter, out List<GeneralToken<string>> attributeValues)
    {
      attributeValues = new List<GeneralToken<string>>();

      while (true)
      {
        GeneralToken<string> attributeValue;

        //Parse element till delimiter.
        ParseStringListElement(sourceLine, ref position, delimiter, out attributeValue);

        attributeValues.Add(attributeValue);

        //Check if the next character is a delimited, otherwise end.
        if (position >= sourceLine.Value.Length || sourceLine.Value[position] != delimiter)
          break;

        position++;
      }

      //Eliminate all empty trailing elements.
      while (attributeValues.Count > 0 && string.IsNullOrEmpty(attributeValues[attributeValues.Count - 1].Value))
      {
        attributeValues.RemoveAt(attributeValues.Count - 1);
      }
    }

    /// <summary>
    /// Parses an element between two delimiters.
    /// </summary>
    /// <param name="sourceLine">The line to search against.</param>
    /// <param name="position">The position in the line.</param>
    /// <param name="delimiter">The character to delimit the list on. If null the rest of the current token is used as an element.</param>
    /// <param name="attributeValue">The parsed value.</param>
    private void ParseStringListElement(GeneralToken<string> sourceLine, ref int position, char? delimiter, out GeneralToken<string> attributeValue)
    {
      //Use either the next char as a separator, or the rest of the string.
      int endIndex;

      if (delimiter == null)
        endIndex = sourceLine.Value.Length;
      else
        //Parse till delimiter or end of line.
        for (endIndex = position; endIndex < sourceLine.Value.Length && sourceLine.Value[endIndex] != delimiter; endIndex++)
        { }

      // A position at or past the end yields an empty token instead of a Substring out-of-range
      // exception.
      string contents = position < sourceLine.Value.Length ? sourceLine.Value.Substring(position, endIndex - position) : string.Empty;

      attributeValue = sourceLine.TokenProvider.Create(sourceLine.Position + position, sourceLine.Line, contents.Length, sourceLine.LinePosition + position, contents);
      // Advancing by the content length leaves the position on the delimiter, which the caller
      // checks and then skips.
      position += attributeValue.Value.Length;
    }

    /// <summary>
    /// Parses an unsigned integer until the next white space.
    /// </summary>
    /// <param name="sourceLine">The line to search against.</param>
    /// <param name="position">The position in the line.</param>
    /// <param name="result">The parsed value.</param>
    /// <returns>A boolean value indicating success.</returns>
    private bool TryParseInt(GeneralToken<string> sourceLine, ref int position, out GeneralToken<int> result)
    {
      int endIndex = position;

      // Only digits are accepted, so signs are rejected and the parse below can only fail on
      // overflow.
      for (; endIndex < sourceLine.Value.Length && char.IsDigit(sourceLine.Value, endIndex); endIndex++)
      { }

      if (endIndex == position)
      {
        _ImportLog.AppendStandardFormatedLogItem(LogState.Error,
          endIndex == sourceLine.Value.Length ? ResourceHelper.Get<FieldLexer>("IntEOLError")
          : ResourceHelper.Format<FieldLexer>("IntInvalidCharError", sourceLine.Value[position]), sourceLine.Line + 1,
          position + 1);
        result = null;
        return false;
      }

      string contents = sourceLine.Value.Substring(position, endIndex - position);

      try
      {
        int number = int.Parse(contents);
        result = sourceLine.TokenProvider.Create(sourceLine.Position + position, sourceLine.Line, endIndex - position, sourceLine.LinePosition + position, number);
        position = endIndex;
        return true;
      }
      catch (OverflowException e)
      {
        _ImportLog.AppendStandardFormatedLogItem(LogState.Error, ResourceHelper.Format<FieldLexer>("IntException", contents, e.Message), sourceLine.Line + 1, position + 1);
        result = null;
        return false;
      }
    }

    /// <summary>
    /// Parses an unsigned integer until the next white space.
    /// </summary>
    /// <param name="sourceLine">The line to search against.</param>
    /// <param name="position">The position in the line.</param>
    /// <param name="result">The parsed value.</param>
    /// <returns>A boolean value indicating success.</returns>
    private bool TryParseUShort(GeneralToken<string> sourceLine, ref int position, out GeneralToken<ushort> result)
    {
      int endIndex = position;

      for (; endIndex < sourceLine.Value.Length && char.IsDigit(sourceLine.Value, endIndex); endIndex++)
      { }

      if (endIndex == position)
      {
        _ImportLog.AppendStandardFormatedLogItem(LogState.Error,
          endIndex == sourceLine.Value.Length ? ResourceHelper.Get<FieldLexer>("UShortEOLError")
          : ResourceHelper.Format<FieldLexer>("UShortInvalidCharError", sourceLine.Value[position]), sourceLine.Line + 1,
          position + 1);
        result = null;
        return false;
      }

      string contents = sourceLine.Value.Substring(position, endIndex - position);

      try
      {
        // Key numbers above 65535 overflow here and are reported instead of being truncated.
        ushort number = ushort.Parse(contents);
        result = sourceLine.TokenProvider.Create(sourceLine.Position + position, sourceLine.Line, endIndex - position, sourceLine.LinePosition + position, number);
        position = endIndex;
        return true;
      }
      catch (OverflowException e)
      {
        _ImportLog.AppendStandardFormatedLogItem(LogState.Error, ResourceHelper.Format<FieldLexer>("UShortException", contents, e.Message), sourceLine.Line + 1, position + 1);
        result = null;
        return false;
      }
    }

    #endregion
  }
}
