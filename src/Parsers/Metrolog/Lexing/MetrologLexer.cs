/*
 * Splits the file's lines into tokens using the analysis result. Lines before the table header
 * index become key/value header entries, the header line becomes the list of column titles, and
 * every later line becomes a table row. All three paths share ParseLine, which calls
 * GetSingleLineElement until it gets a token whose value is null, and which splits on the first
 * character of the separator string only. A row is kept only when it has more than two fields and
 * passes the mandatory-column check, which logs a warning for each line it rejects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Metrolog.Analysis;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Metrolog.Lexing {

    public static class MetrologLexer {

        public static MetrologLexingResult GetLexingResult(List<GeneralToken<string>> fileLineTokens, MetrologFileAnalysisResult analysisResult, bool allowEmptyDirectionColumn, ImportLog importLog) {
            MetrologLexingResult lexingResult = new MetrologLexingResult();
            lexingResult.HeaderEntries = GetHeaderEntries(fileLineTokens.GetRange(index: 0, count: analysisResult.TableHeaderLineIndex), analysisResult.HeaderVariablesSeparator);
            lexingResult.TableHeaderValues = GetTableHeaderValues(fileLineTokens[analysisResult.TableHeaderLineIndex], analysisResult.TableColumnsSeparator);
            lexingResult.TableEntries = GetTableEntries(fileLineTokens.GetRange(analysisResult.TableHeaderLineIndex + 1, fileLineTokens.Count - analysisResult.TableHeaderLineIndex - 1),
                                                        analysisResult.TableColumnsSeparator, allowEmptyDirectionColumn, importLog);
            return lexingResult;
        }

        private static InsertionOrderedDictionary<GeneralToken<string>, GeneralToken<string>> GetHeaderEntries(IReadOnlyList<GeneralToken<string>> headerLines, string headerVariablesSeparator) {
            InsertionOrderedDictionary<GeneralToken<string>, GeneralToken<string>> headerEntries = new InsertionOrderedDictionary<GeneralToken<string>, GeneralToken<string>>();

            foreach (GeneralToken<string> line in headerLines) {
                TokenCollection lineEntries = ParseLine(line.ToLineLexingContext(), headerVariablesSeparator[0]);
                // A header line is used only when it splits into exactly two fields. For example,
                // 'Key:Value' gives the key token 'Key' and the value token 'Value'. Lines with
                // more or fewer fields are dropped.
                if (lineEntries != null && lineEntries.FieldValues.Count == 2) {
                    GeneralToken<string> entry = lineEntries.FieldValues[1];
                    if (!entry.Value.IsNullOrEmpty()) { //if no value exists, that entry is ignored
                        //since values consisting only of '-' mean that the value is not available, they are ignored
                        if (entry.Value.Any(character => character != '-')) {
                            headerEntries.Add(lineEntries.FieldValues[0], entry);
                        }
                    }
                }
            }

            return headerEntries;
        }

        private static TokenCollection GetTableHeaderValues(GeneralToken<string> tableHeaderLineToken, string tableColumnsSeparator) {
            return ParseLine(tableHeaderLineToken.ToLineLexingContext(), tableColumnsSeparator[0]);
        }

        private static List<TokenCollection> GetTableEntries(IReadOnlyList<GeneralToken<string>> tableLines, string tableColumnsSeparator, bool allowEmptyDirectionColumn, ImportLog importLog) {
            List<TokenCollection> tableEntries = new List<TokenCollection>();

            foreach (GeneralToken<string> lineToken in tableLines) {
                TokenCollection lineEntries = ParseLine(lineToken.ToLineLexingContext(), tableColumnsSeparator[0]);
                // Requiring more than two fields guarantees that indices 1 and 2 exist before
                // CheckExistenceOfMandatoryColumns reads them.
                if (lineEntries != null && lineEntries.FieldValues.Count > 2 && CheckExistenceOfMandatoryColumns(lineEntries, allowEmptyDirectionColumn, importLog))
                    tableEntries.Add(lineEntries);
            }

            return tableEntries;
        }

        private static bool CheckExistenceOfMandatoryColumns(TokenCollection lineEntries, bool allowEmptyDirectionColumn, ImportLog importLog) {
            // Field 1 must hold a name. The token's Line is zero-based, hence the +1 in the
            // message, and the printed column number is the Column enum value plus one.
            if (string.IsNullOrWhiteSpace(lineEntries.FieldValues[1].Value)) {
                importLog.AppendStandardFormatedLogItem(LogState.Warning,
                                                        $"Line {lineEntries.FieldValues[1].Line + 1} contains no characteristic name in column {(int) Column.Merkmal + 1}. Therefore this data line is ignored.");
                return false;
            }

            // When empty directions are allowed, only the name check applies, and the tree builder
            // later uses the feature itself as the leaf for such a row.
            if (!allowEmptyDirectionColumn && string.IsNullOrWhiteSpace(lineEntries.FieldValues[2].Value)) {
                importLog.AppendStandardFormatedLogItem(LogState.Warning,
                                                        $"Line {lineEntries.FieldValues[2].Line + 1} contains no direction name in column {(int) Column.Richtung + 1}. Therefore this data line is ignored.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The loop ends on the null-valued token returned once the context is empty. An empty
        /// string still counts as a field, so 'a;;b' yields 'a', '' and 'b', while 'a;' yields only
        /// 'a'.
        /// </summary>
        private static TokenCollection ParseLine(LineLexingContext context, char separator) {
            TokenCollection result = new TokenCollection();

            GeneralToken<string> lineElement;
            while ((lineElement = GetSingleLineElement(context, separator)).Value != null) {
                result.FieldValues.Add(lineElement);
            }

            return result;
        }

        private static GeneralToken<string> GetSingleLineElement(LineLexingContext context, char separator) {
            // A null value, not an empty string, is the end marker that ParseLine stops on.
            if (context.IsEmpty())
                return context.TokenProvider.Create(context.GetAbsolutePosition(), context.GetLineNumber(), 0, context.GetLinePosition(), null as string);

            context.TrimLeft();

            int indexOfSeparator = 0;
            // The scan stops at the first separator character or at the end of the remaining text;
            // an index equal to the length means no separator was found.
            for (; indexOfSeparator < context.GetLength(); ++indexOfSeparator) {
                if (context[indexOfSeparator] == separator)
                    break;
            }

            int absolutePositionInfoStart = context.GetAbsolutePosition();
            int linePositionInfoStart = context.GetLinePosition();
            // TrimEnd with an empty array removes trailing whitespace, so '12.5  ;' gives '12.5'.
            string value = context.Substring(0, indexOfSeparator).TrimEnd(Array.Empty<char>());

            // Math.Min keeps the move inside the remaining text when no separator was found. The
            // last field therefore empties the context, and the next call returns the null
            // terminator.
            context.MoveStartIndex(Math.Min(indexOfSeparator + 1, context.GetLength()));

            // The stored length is the distance to the separator counted after the left trim, so
            // it includes any trailing whitespace that was trimmed off the value.
            return context.TokenProvider.Create(absolutePositionInfoStart, context.GetLineNumber(), indexOfSeparator, linePositionInfoStart, value);
        }
    }

    /// <summary>
    /// Consumed by MetrologTreeBuilder. Header entries keep their insertion order, and
    /// TableHeaderValues supplies the column titles that row fields are matched to by index.
    /// </summary>
    public class MetrologLexingResult {

        public InsertionOrderedDictionary<GeneralToken<string>, GeneralToken<string>> HeaderEntries { get; set; }

        public TokenCollection TableHeaderValues { get; set; }

        public List<TokenCollection> TableEntries { get; set; }

    }
}
