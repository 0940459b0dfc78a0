/*
 * Builds a chain of nested parts from a list of name cells, starting at the current inspection
 * plan entity. The innermost part becomes both the current part and the current entity.
 */
using System;
using System.Collections.Generic;
using CsvParser = Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Exceptions;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
	public class CreatePartsNode : IFlowExecutable
	{
		private readonly IGetContentListFlowExecutable _ContentNodes;
		
		public CreatePartsNode(IGetContentListFlowExecutable contentNodes)
		{
			_ContentNodes = contentNodes ?? throw new ArgumentNullException(nameof(contentNodes));
		}

		/// <summary>
		/// Blank names return the parent unchanged, so the names "A", "", "B" under the root yield
		/// root/A/B. A parent that is not a part is rejected. An existing child with the same name
		/// is reused and only gains the new file positions.
		/// </summary>
		private InspectionPlanTreeItem CreatePart(InspectionPlanTreeItem parent, CsvParser.CsvCell partName)
		{
			if (string.IsNullOrWhiteSpace(partName?.Value))
			{
				return parent;
			}

			if (parent.Type != InspectionPlanItemType.Part)
			{
				throw new CsvFlowException($"The parent '{parent.Name}' for part '{partName.Value}' must be a part.");
			}

			var partPositionalString = PositionInfoHelper.ToPositionalString(partName);

			InspectionPlanTreeItem part;
			// 1 part will be used if already existing, no check for filePosition and type
			if (parent.TryGetChild(partName.Value, out part))
			{
				part.FilePositionInfos.AddRange(partPositionalString.GetAbsoluteFilePositions());
				return part;
			}

			part = new InspectionPlanTreeItem(InspectionPlanItemType.Part, partPositionalString)
			{
				Name = partName.Value
			};
			parent.AddChild(part);

			return part;
		}

		public void Run(Context context)
		{
			var contents = _ContentNodes?.Run(context);
			// A null list leaves the scope unchanged, while an empty list sets the current part to
			// the current entity.
			if (contents == null)
			{
				return;
			}

			var currentNode = context.Scope.CurrentInspectionPlanEntity;
			foreach (var content in contents)
			{
				currentNode = CreatePart(currentNode, content);
			}

			context.Scope.CurrentPart = currentNode;
			context.Scope.CurrentInspectionPlanEntity = currentNode;
		}
	}
}
