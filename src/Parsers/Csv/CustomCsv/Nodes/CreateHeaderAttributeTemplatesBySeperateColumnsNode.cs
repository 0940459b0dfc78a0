using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
	/// <summary>
	///     Use all rows between <paramref name="headerRowStartIndex"/> and <paramref name="headerRowEndIndex"/> as header rows and create attribute templates by name node and value node.
	/// </summary>
	public class CreateHeaderAttributeTemplatesBySeperateColumnsNode : IFlowExecutable
	{
		/// <summary>
		/// Same row loop as the separator variant, but name and value come from separate getter
		/// nodes that read the current single-row selection.
		/// </summary>
		private readonly int _HeaderRowStartIndex;
		private readonly int _HeaderRowEndIndex;
		private readonly IGetContentFlowExecutable _SingleContentGetterNodeName;
		private readonly IGetContentFlowExecutable _SingleContentGetterNodeValue;

		public CreateHeaderAttributeTemplatesBySeperateColumnsNode(int headerRowStartIndex, int headerRowEndIndex, IGetContentFlowExecutable singleContentGetterNodeName, IGetContentFlowExecutable singleContentGettNodeValue)
		{
			_HeaderRowStartIndex = headerRowStartIndex;
			_HeaderRowEndIndex = headerRowEndIndex;
			_SingleContentGetterNodeName = singleContentGetterNodeName;
			_SingleContentGetterNodeValue = singleContentGettNodeValue;
		}

		public void Run(Context context)
		{
			context.PushScope();

			context.Scope.Selection = new Selection(new List<Range>
			{
				new Range(_HeaderRowStartIndex, _HeaderRowEndIndex + 1) // Define header rows to iterate
			}, new List<Range>
			{
				new Range(0, context.Table.TableWidth) // Get the whole rows, part could be ignored
			});

			foreach (var row in context.Scope.Selection.GetRowIndices())
			{
				// Only non-empty rows
				if (context.Table.GetRow(row).All(cell => string.IsNullOrWhiteSpace(cell.Value)))
				{
					continue;
				}

				context.Scope.Selection = SelectionHelper.GetCurrentSelectionForSingleRow(row, context.Scope.Selection);
				CreateAttributeTemplateHelper.CreateHeaderAttributeTemplate(context, _SingleContentGetterNodeName, _SingleContentGetterNodeValue);
			}

			context.PopScope();
		}
	}
}
