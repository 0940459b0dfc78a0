using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
	/// <summary>
	/// Runs the child nodes once per selected row; rows with only blank cells are skipped unless
	/// ignoreEmptyRows is false.
	/// </summary>
	public class ForEachRowNode : IFlowExecutable
	{
		private readonly List<IFlowExecutable> _ExecutableChildNodesForEachRow;
		private readonly bool _IgnoreEmptyRows;

		public ForEachRowNode(IEnumerable<IFlowExecutable> executableChildNodesForEachRow, bool ignoreEmptyRows = true)
		{
			_ExecutableChildNodesForEachRow = executableChildNodesForEachRow?.ToList();
			_IgnoreEmptyRows = ignoreEmptyRows;
		}

		public void Run(Context context)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			if (_ExecutableChildNodesForEachRow == null)
			{
				return;
			}

			// No scope is pushed, so the single-row selection of the last handled row stays in
			// place after the loop.
			var rowIndices = context.Scope.Selection.GetRowIndices();
			foreach (var rowIndex in rowIndices)
			{
				if (_IgnoreEmptyRows && context.Table.GetRow(rowIndex).All(cell => string.IsNullOrWhiteSpace(cell.Value)))
				{
					continue;
				}

				// restore selection, because the row selection was replaced while executing the executableChildNodes calls
				context.Scope.Selection = SelectionHelper.GetCurrentSelectionForSingleRow(rowIndex, context.Scope.Selection);
				foreach (var executable in _ExecutableChildNodesForEachRow)
				{
					// Child nodes here are called without a null check, unlike the other loops.
					executable.Run(context);
				}
			}
		}
	}
}
