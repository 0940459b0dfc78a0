/*
 * Parses a one-based column range text such as "2,5-7;10-END" into zero-based column indices and
 * writes them into the scope selection. "END" stands for the table width, commas and semicolons
 * separate the parts, and a dash gives an inclusive range that may also run downward. Numbers
 * outside 1 to the width are dropped without a message. A part that cannot be parsed logs a
 * caution and empties the whole list. The text is parsed again on each Run, so "END" follows the
 * width of the current table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
    public class SelectColumnsByIndexRangeNode : IFlowExecutable
    {
        // Private fields ################################################################################################

        /// <summary>
        /// Special text which can be used for selecting last column in a column index range e.g "12-END".
        /// </summary>
        private const string NumberEndVariable = "END";

        /// <summary>
        /// Special character which is used in column range like 12-15.
        /// </summary>
        private const char NumberRangeDelimiter = '-';

        /// <summary>
        /// Special character which is used to separate column range like 12,16-18.
        /// </summary>
        private const char NumberSeparator1 = ',';

        /// <summary>
        /// Alternative special character which is used to separate column range like 12,16-18.
        /// </summary>
        private const char NumberSeparator2 = ';';

        /// <summary>
        /// String which represents the index range.
        /// </summary>
        private readonly string _NumberRange;

        /// <summary>
        /// Behavioral constructor.
        /// </summary>
        public SelectColumnsByIndexRangeNode(string numberRange)
        {
            // Only null is rejected; blank text is accepted and only logged when Run executes.
            if (numberRange == null)
            {
                throw new ArgumentNullException(nameof(numberRange));
            }
            _NumberRange = numberRange;
        }

        // Private methods ###############################################################################################
        private List<int> GetIndicesForIndexRange(int tableWidth, ImportLog importLog)
        {
            // The parser returns one-based numbers, and subtracting one makes them zero-based;
            // "1,3" becomes indices 0 and 2.
            List<int> result = GetNumbersOfRanges(_NumberRange, importLog, tableWidth).ToList();
            for (int index = 0; index < result.Count; index++)
            {
                result[index] = result[index] - 1;
            }
            return result;
        }

        private static IEnumerable<int> GetNumbersOfRanges(string ranges, ImportLog importLog, int maxNumber, int minNumber = 1)
        {
            // The replacement ignores case, so "end" works too; with a width of 12, "10-END"
            // becomes "10-12".
            string rangesReplaced = Regex.Replace(ranges, NumberEndVariable, maxNumber.ToString(), RegexOptions.IgnoreCase);
            // A table with no columns gives an empty result before any part is parsed or logged.
            if (maxNumber < minNumber || maxNumber < 1)
            {
                return new int[] { };
            }
            List<int> result = new List<int>();
            try
            {
                // Both separators mean the same and may be mixed; empty parts such as the middle
                // of "1,,3" are skipped further down.
                foreach (string text in rangesReplaced.Split(new[] { NumberSeparator1, NumberSeparator2 }))
                {
                    // Any part with a dash counts as a range, so a negative number like "-3"
                    // splits into an empty start and fails as invalid.
                    if (text.Contains(NumberRangeDelimiter))
                    {
                        string[] borders = text.Split(new[] { NumberRangeDelimiter });
                        // More than one dash, as in "1-2-3", or a side that is not an integer
                        // falls through to the invalid case below.
                        if (borders.Length == 2 && int.TryParse(borders[0], out int startNumber) && int.TryParse(borders[1], out int endNumber))
                        {
                            // A descending range is added in its written order: "7-5" adds 7, 6,
                            // 5. Duplicates across parts are kept, so "1,1-2" gives 1, 1, 2.
                            if (endNumber < startNumber)
                            {
                                for (int i = startNumber; i >= endNumber; i--)
                                {
                                    // Ranges are clipped to the table, not rejected; with a width
                                    // of 4, "3-6" adds only 3 and 4.
                                    if (i >= minNumber && i <= maxNumber)
                                    {
                                        result.Add(i);
                                    }
                                }
                            }
                            else
                            {
                                for (int i = startNumber; i <= endNumber; i++)
                                {
                                    if (i >= minNumber && i <= maxNumber)
                                    {
                                        result.Add(i);
                                    }
                                }
                            }
                            continue;
                        }
                        importLog.AppendStandardFormatedLogItem(LogState.Caution, $"The column number definition '{ranges}' contains invalid characters "
  + "(only numbers, comma, semicolon, dash and 'END' are valid).");
                        // Numbers from earlier valid parts are discarded too, so one bad part
                        // empties the whole result.
                        result.Clear();
                        return result;
                    }
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        continue;
                    }
                    if (int.TryParse(text, out int number))
                    {
                        // A single number outside the table, such as 0 or 99 with a width of 5, is
                        // dropped without a log entry.
                        if (number >= minNumber && number <= maxNumber)
                        {
                            result.Add(number);
                        }
                    }
                    else
                    {
                        importLog.AppendStandardFormatedLogItem(LogState.Caution, $"The column number definition '{ranges}' contains invalid characters " + "(only numbers, comma, semicolon, dash and 'END' are valid).");
                        result.Clear();
                        return result;
                    }
                }
            }
            catch
            {
                result.Clear();
                throw;
            }
            return result;
        }

        // IFlowExecutable Members #######################################################################################

        /// <summary>
        /// Execute the logic of node.
        /// </summary>
        public void Run(Context context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            List<int> columnRange = null;
            // Blank text is only logged, and columnRange stays null.
            if (string.IsNullOrWhiteSpace(_NumberRange))
            {
                context.ImportLog.AppendStandardFormatedLogItem(LogState.Caution, "No column number was specified for one column definition.");
            }
            else
            {
                columnRange = GetIndicesForIndexRange(context.Table.TableWidth, context.ImportLog);
            }
            // A null list and an empty list both become a new empty list, so the selection is set
            // on every Run.
            context.Scope.Selection = SelectionHelper.GetCurrentSelectionForListOfColumns(columnRange.IsNullOrEmpty() ? new List<int>() : columnRange, context.Scope.Selection);
        }
    }
}
