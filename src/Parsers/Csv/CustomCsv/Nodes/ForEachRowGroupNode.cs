/*
 * Splits the selected rows into groups whose grouping values match and runs the child nodes once
 * per group, with the selection narrowed to that group's rows. GetRowContents reads the values for
 * each row separately. GetGroupsRowIndices collects the row indices for each distinct value list.
 * Run then executes the children inside a pushed scope for each group.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
	public class ForEachRowGroupNode : IFlowExecutable
	{
		private readonly List<IFlowExecutable> _ExecutableChildNodesForEachRowGroup;
		private readonly IGetContentListFlowExecutable _GroupingValuesGetterNode;

		public ForEachRowGroupNode(IEnumerable<IFlowExecutable> executableChildNodesForEachRowGroup, IGetContentListFlowExecutable groupingValuesGetterNode)
		{
			_ExecutableChildNodesForEachRowGroup = executableChildNodesForEachRowGroup?.ToList();
			_GroupingValuesGetterNode = groupingValuesGetterNode;
		}

		/// <summary>
		/// Each row is read in its own pushed scope narrowed to that row, so the getter sees a
		/// single row and the caller's selection survives.
		/// </summary>
		private Dictionary<int, List<string>> GetRowContents(Context context)
		{
			var rowContents = new Dictionary<int, List<string>>();
			var selectedRowIndices = context.Scope.Selection.GetRowIndices();
			
			foreach(var rowIndex in selectedRowIndices)
			{
				context.PushScope();
				context.Scope.Selection = SelectionHelper.GetCurrentSelectionForSingleRow(rowIndex, context.Scope.Selection);
				var contents = _GroupingValuesGetterNode.Run(context).Select(cell => cell.Value).ToList();
				rowContents.Add(rowIndex, contents);
				context.PopScope();
			}

			return rowContents;
		}

		/// <summary>
		/// List keys compare by reference, so matching scans the existing keys with SequenceEqual,
		/// which requires the same values in the same order. Rows 5, 6 and 7 with values [A,1],
		/// [B,1] and [A,1] give the groups [5, 7] and [6].
		/// </summary>
		private static List<List<int>> GetGroupsRowIndices(Dictionary<int, List<string>> rowContents)
		{
			var groupsDication = new Dictionary<List<string>, List<int>>();

			foreach(var rowContent in rowContents)
			{
				var group = false;
				foreach(var groupsDictionaryItem in groupsDication)
				{
					if (groupsDictionaryItem.Key.SequenceEqual(rowContent.Value))
					{
						groupsDictionaryItem.Value.Add(rowContent.Key);
						group = true;
						break;
					}
				}

				if (!group)
				{
					groupsDication.Add(rowContent.Value, new List<int>() { rowContent.Key });
				}
			}

			return groupsDication.Select(group => group.Value).ToList();
		}

		public void Run(Context context)
		{
			// Without a child list, no rows are read or grouped.
			if (_ExecutableChildNodesForEachRowGroup == null)
			{
				return;
			}

			var rowContents = GetRowContents(context);
			var rowGroups = GetGroupsRowIndices(rowContents);

			// Execute for each row group
			foreach (var rowGroup in rowGroups)
			{
				context.PushScope();
				context.Scope.Selection = SelectionHelper.GetCurrentSelectionForListOfRows(rowGroup, context.Scope.Selection);

				foreach (var executableChildNode in _ExecutableChildNodesForEachRowGroup)
				{
					executableChildNode?.Run(context);
				}

				context.PopScope();
			}
		}
	}
}
