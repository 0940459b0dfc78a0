/*
 * Replaces the scope selection with one built from an empty column list. The other select nodes
 * make the same call when they find no columns.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
    public class SelectNoColumnNode : IFlowExecutable
    {
        // IFlowExecutable Members #######################################################################################
        /// <summary>
        /// Execute the logic of node.
        /// </summary>
        public void Run(Context context)
        {
            // A null context throws before the scope is touched.
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            context.Scope.Selection = SelectionHelper.GetCurrentSelectionForListOfColumns(new List<int>(), context.Scope.Selection);
        }
    }
}
