/*
 * Selects every column whose cell in a fixed header row matches a wildcard pattern, then writes
 * that column list into the scope selection. The matching indices are cached in the instance after
 * a Run, and later runs reuse them without reading the header row again. An empty match list does
 * not count as cached, so it is computed again on each Run. A missing header row is logged as a
 * caution and gives an empty column list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
    public class SelectColumnsByHeaderNode : IFlowExecutable
    {
        // Private fields ################################################################################################

        /// <summary>
        /// Row in which header cell is in.
        /// </summary>
        private readonly int _HeaderRowIndex;

        /// <summary>
        /// Content of header cell
        /// </summary>
        private readonly string _HeaderCellContent;

        /// <summary>
        /// List of currently selected column indices.
        /// </summary>
        private List<int> _CurrentColumnIndices;

        /// <summary>
        /// Behavioral constructor.
        /// </summary>
        public SelectColumnsByHeaderNode(int headerRowIndex, string headerCellContent)
        {
            // Only null is rejected here; empty or blank content is accepted and only logged when
            // Run executes.
            if (headerCellContent == null)
            {
                throw new ArgumentNullException(nameof(headerCellContent));
            }
            _HeaderRowIndex = headerRowIndex;
            _HeaderCellContent = headerCellContent;
        }

        /// <summary>
        /// The index is zero-based. An index outside the table becomes a caution, shown one-based
        /// to the user, and an empty row, so Run still sets a selection.
        /// </summary>
        private List<CsvCell> GetHeaderRow(Context context)
        {
            try
            {
                return context.Table.GetRow(_HeaderRowIndex);
            }
            catch (ArgumentOutOfRangeException)
            {
                context.ImportLog.AppendStandardFormatedLogItem(LogState.Caution, $"The defined row number '{_HeaderRowIndex + 1}' for column headers does not exists in CSV file.");
                return new List<CsvCell>();
            }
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
            if (_CurrentColumnIndices.IsNullOrEmpty())
            {
                // The blank case is only logged; matching still goes on with the trimmed empty
                // pattern.
                if (string.IsNullOrWhiteSpace(_HeaderCellContent))
                {
                    context.ImportLog.AppendStandardFormatedLogItem(LogState.Caution, "No column header was specified for one column definition.");
                }
                List<CsvCell> headerRow = GetHeaderRow(context);
                // The pattern and each header cell are trimmed before matching, so leading or
                // trailing spaces on either side do not prevent a match.
                Regex cellContentRegex = RegExTools.WildcardToRegex(_HeaderCellContent.Trim(), true);
                // The indices are zero-based positions in the header row, in ascending order.
                _CurrentColumnIndices = Enumerable.Range(0, headerRow.Count).Where(i => cellContentRegex.IsMatch(headerRow[i].Value.Trim())).ToList();
            }
            context.Scope.Selection = SelectionHelper.GetCurrentSelectionForListOfColumns(_CurrentColumnIndices, context.Scope.Selection);
        }
    }
}
