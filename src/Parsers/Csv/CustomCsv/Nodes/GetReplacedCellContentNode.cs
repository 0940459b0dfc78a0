using System;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
    /// <summary>
    /// Replaces a cell value by a lookup in the table while keeping the original source token for
    /// position reporting.
    /// </summary>
    public class GetReplacedCellContentNode : IGetContentFlowExecutable
    {
        // Private fields ################################################################################################

        /// <summary>
        /// IGetContentFlowExecutable that defines the flow to get content value for defined column.
        /// </summary>
        private readonly IGetContentFlowExecutable _SingleContentGetterNode;

        /// <summary>
        /// Defines the replacement table.
        /// </summary>
        private readonly InsertionOrderedDictionary<string, string> _ReplacementTable;

        /// <summary>
        /// Behavioral constructor.
        /// </summary>
        public GetReplacedCellContentNode(IGetContentFlowExecutable singleContentGetterNode, InsertionOrderedDictionary<string, string> replacementTable)
        {
            _SingleContentGetterNode = singleContentGetterNode ?? throw new ArgumentNullException(nameof(singleContentGetterNode));
            _ReplacementTable = replacementTable;
        }

        // IGetContentFlowExecutable Members #############################################################################
        /// <summary>
        /// Execute the logic of node and return content of before defined cell.
        /// </summary>
        /// <returns>CsvCell of query. Null if nothing is found.</returns>
        public CsvCell Run(Context context)
        {
            CsvCell cell = _SingleContentGetterNode.Run(context);
            if (cell == null)
            {
                return null;
            }

            if (_ReplacementTable == null)
            {
                return cell;
            }

            // The lookup uses the raw cell value as the key, without trimming, so " A" does not
            // match a key of "A".
            if (!_ReplacementTable.TryGetValue(cell.Value, out string replacedCellContent))
            {
                return cell;
            }

            // A blank replacement counts as no replacement and keeps the original cell rather than
            // emptying it.
            if (string.IsNullOrWhiteSpace(replacedCellContent))
            {
                return cell;
            }

            CsvToken token = cell.CsvToken;
            if (token == null)
            {
                return new CsvCell(replacedCellContent);
            }

            // A copied token keeps the error position pointing at the original text in the file.
            return new CsvCell(replacedCellContent, new CsvToken(token.Value, token.Position, token.LinePosition, token.LineNumber, token.Length));
        }
    }
}
