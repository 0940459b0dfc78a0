/*
 * Builds one cell per selected column. It walks the column indices of the current scope selection,
 * narrows the selection to one column on each pass, runs the configured child nodes against the
 * context, then asks the single-content getter for a cell and keeps each non-null result in column
 * order. Child nodes and the getter share the context, so they see only the column of the current
 * pass, and the scope still holds the last pass's selection once the loop ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
    public class GetForEachColumnNode : IGetContentListFlowExecutable
    {
        // Private fields ################################################################################################

        /// <summary>
        /// List of <see cref="IFlowExecutable"/> for every column execution node.
        /// </summary>
        private readonly List<IFlowExecutable> _ExecutableChildNodesForEachColumn;

        /// <summary>
        /// IGetContentFlowExecutable that defines the flow to get content values for defined column.
        /// </summary>
        private readonly IGetContentFlowExecutable _ContentGetterNode;

        /// <summary>
        /// Behavioral constructor.
        /// </summary>
        public GetForEachColumnNode(IEnumerable<IFlowExecutable> executableChildNodesForEachColumn, IGetContentFlowExecutable contentGetterNode)
        {
            // The getter is required because Run calls it on every column, while the child list
            // may be null and is then simply skipped.
            if (contentGetterNode == null)
            {
                throw new ArgumentNullException(nameof(contentGetterNode));
            }
            // ToList takes a copy of the children, so later changes to the caller's sequence do
            // not change what runs.
            _ExecutableChildNodesForEachColumn = executableChildNodesForEachColumn?.ToList();
            _ContentGetterNode = contentGetterNode;
        }

        // IGetContentListFlowExecutable Members #########################################################################
        /// <summary>
        /// Execute the logic of node and return contents of before defined columns.
        /// </summary>
        /// <returns>CsvCells of query.</returns>
        public List<CsvCell> Run(Context context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            List<CsvCell> result = new List<CsvCell>();
            // With no selection or no column ranges the result is an empty list, never null, so
            // callers can enumerate it directly.
            if (context.Scope.Selection == null || context.Scope.Selection.ColumnRanges.IsNullOrEmpty())
            {
                return result;
            }
            // The foreach expression is evaluated once, so the indices come from the selection as
            // it was before the loop, and reassigning the scope selection inside the loop does not
            // change which columns are visited.
            foreach (int columnIndex in context.Scope.Selection.GetColumnIndices())
            {
                // The selection passed in is the one currently on the scope, which from the second
                // column on is the one set by the previous pass.
                context.Scope.Selection = SelectionHelper.GetCurrentSelectionForSingleColumn(columnIndex, context.Scope.Selection);
                if (!_ExecutableChildNodesForEachColumn.IsNullOrEmpty())
                {
                    foreach (IFlowExecutable node in _ExecutableChildNodesForEachColumn)
                    {
                        node?.Run(context);
                    }
                }
                CsvCell node1 = _ContentGetterNode.Run(context);
                // A null cell is dropped, so the list can be shorter than the number of columns,
                // and its positions do not line up with column indices.
                if (node1 != null)
                {
                    result.Add(node1);
                }
            }
            return result;
        }
    }
}
