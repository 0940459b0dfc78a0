/*
 * Runs its child nodes once per column of the current selection, inside a pushed scope that
 * narrows the selection to that column before each pass. The scope is popped afterwards, so
 * callers keep their own selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
	public class ForEachColumnNode : IFlowExecutable
	{
		private readonly List<IFlowExecutable> _ExecutableChildNodesForEachColumn;

		/// <summary>
		/// The children are copied to a list once, so a lazy sequence is not enumerated again for
		/// every column. Null entries are kept and skipped at run time.
		/// </summary>
		public ForEachColumnNode(IEnumerable<IFlowExecutable> executableChildNodesForEachColumn)
		{
			if (executableChildNodesForEachColumn == null)
			{
				throw new ArgumentNullException(nameof(executableChildNodesForEachColumn));
			}
			_ExecutableChildNodesForEachColumn = executableChildNodesForEachColumn.ToList();
		}

		public void Run(Context context)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			if (context.Scope.Selection == null)
			{
				throw new NullReferenceException("The current selection of the context is null. A column selection is necessary for the ForEachColumnNode.");
			}

			context.PushScope();

			var columnIndices = context.Scope.Selection.GetColumnIndices();
			foreach (var columnIndex in columnIndices)
			{
				// restore selection, because the column selection was changed while executing the executableChildNodes calls
				context.Scope.Selection = SelectionHelper.GetCurrentSelectionForSingleColumn(columnIndex, context.Scope.Selection);

				foreach (var executableChildNode in _ExecutableChildNodesForEachColumn)
				{
					executableChildNode?.Run(context);
				}
			}

			context.PopScope();
		}
	}
}
