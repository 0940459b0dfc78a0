/*
 * Works out how a Metrolog text file is laid out before it is lexed: which string splits table
 * columns, which line holds the table header, and which string splits the key/value lines above
 * that header. GetAnalysisResult runs these steps in a fixed order, because the header line is
 * found with the column separator and the header-variable separator is counted only on lines
 * before that header line. Each separator is either taken from the fragment's fixed setting or, in
 * automatic mode, chosen from the fragment's candidate set by counting regex matches.
 * MetrologFileAnalysisResult carries the three values on to the lexer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Metrolog.Analysis {

    public static class MetrologFileAnalyser {

        public static MetrologFileAnalysisResult GetAnalysisResult(IReadOnlyList<GeneralToken<string>> fileLineTokens, MetrologFragment metrologFragment) {
            MetrologFileAnalysisResult analysisResult = new MetrologFileAnalysisResult();

            if (metrologFragment.GetTableColumnsSeparatorEnum() == TableColumnsSeparators.AutomaticDetection) {
                // Automatic mode counts over every line of the file, data rows included, so the
                // column separator is the candidate with the highest total number of matches.
                analysisResult.TableColumnsSeparator = DetectTableColumnsSeparator(fileLineTokens, metrologFragment.GetPossibleTableColumnsSeparators());
            }
            else {
                analysisResult.TableColumnsSeparator = metrologFragment.GetTableColumnsSeparatorString();
            }

            analysisResult.TableHeaderLineIndex = DetectTableHeaderLineIndex(fileLineTokens, analysisResult.TableColumnsSeparator);

            if (metrologFragment.GetHeaderVariablesSeparatorEnum() == HeaderVariablesSeparators.AutomaticDetection) {
                analysisResult.HeaderVariablesSeparator = DetectHeaderVariablesSeparator(fileLineTokens, analysisResult.TableHeaderLineIndex, metrologFragment.GetPossibleHeaderVariablesSeparators());
            }
            else {
                analysisResult.HeaderVariablesSeparator = metrologFragment.GetHeaderVariablesSeparatorString();
            }

            return analysisResult;
        }

        /// <summary>
        /// Each candidate is passed to Regex as a pattern, so regex metacharacters in it are
        /// interpreted rather than matched literally. A candidate's score is the sum of its matches
        /// over all lines.
        /// </summary>
        private static string DetectTableColumnsSeparator(IReadOnlyList<GeneralToken<string>> fileLineTokens, HashSet<string> possibleTableColumnsSeparators) {
            Dictionary<string, int> separatorAmounts = new Dictionary<string, int>();
            foreach (string separator in possibleTableColumnsSeparators) {
                separatorAmounts.Add(separator, 0);

                foreach (GeneralToken<string> lineToken in fileLineTokens) {
                    separatorAmounts[separator] += Regex.Matches(lineToken.Value, separator).Count;
                }
            }

            // On equal counts the lambda returns sep2, so the candidate enumerated later wins. For
            // example, counts of 40 for ';' and 40 for ',' yield ',' when ';' is enumerated first.
            KeyValuePair<string, int> maxSeparator = separatorAmounts.Aggregate((sep1, sep2) => sep1.Value > sep2.Value ? sep1 : sep2);
            return maxSeparator.Key;
        }

        private static int DetectTableHeaderLineIndex(IReadOnlyList<GeneralToken<string>> fileLineTokens, string tableColumnsSeparator) {
            for (int i = 0; i < fileLineTokens.Count; ++i) {
                // A line needs at least three separator matches and the first such line is taken.
                // With ';', the line 'a;b;c;d' qualifies, but 'a;b;c' has only two matches and
                // does not.
                if (Regex.Matches(fileLineTokens[i].Value, tableColumnsSeparator).Count > 2) { //if a line with more than 2 columns was found, it is possibly the header line
                    return i;
                }
            }

            return 0; //if no lines with more than two columns exists, index 0 is proposed
        }

        private static string DetectHeaderVariablesSeparator(IReadOnlyList<GeneralToken<string>> fileLineTokens, int tableHeaderLineIndex, HashSet<string> possibleHeaderVariablesSeparators) {
            // A header index of 0 leaves no lines before the header, so the whole file is examined
            // instead of an empty range.
            List<GeneralToken<string>> fileLineTokensBeforeHeader = tableHeaderLineIndex > 0 ? fileLineTokens.GetRange(startIndex: 0, count: tableHeaderLineIndex).ToList() : fileLineTokens.ToList();

            //determine all possible separators separately in each line (if there amount matches not, the line will be evaluated as non header variable line)
            Dictionary<string, int> separatorAmounts = new Dictionary<string, int>();
            foreach (string separator in possibleHeaderVariablesSeparators) {
                separatorAmounts.Add(separator, 0);

                foreach (GeneralToken<string> lineToken in fileLineTokensBeforeHeader) {
                    // A line scores for a candidate only when that candidate occurs exactly once,
                    // as in 'Key:Value'. Lines such as 'a:b:c', or lines without the candidate,
                    // add nothing.
                    if (Regex.Matches(lineToken.Value, separator).Count == 1) {
                        separatorAmounts[separator] += 1;
                    }
                }
            }

            //return that one with most matches in all lines
            KeyValuePair<string, int> maxSeparator = separatorAmounts.Aggregate((sep1, sep2) => sep1.Value > sep2.Value ? sep1 : sep2);
            return maxSeparator.Key;
        }

    }

    /// <summary>
    /// Filled by GetAnalysisResult. The lexer uses TableHeaderLineIndex to split the lines and uses
    /// only the first character of each separator string.
    /// </summary>
    public class MetrologFileAnalysisResult {
        public string HeaderVariablesSeparator { get; set; }

        public string TableColumnsSeparator { get; set; }

        public int TableHeaderLineIndex { get; set; }

    }
}
