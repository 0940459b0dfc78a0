/*
 * Builds a chain of nested characteristics in the same way as the characteristic list node, but
 * qualifies each name with its parent's name when the parent is a characteristic. The deepest item
 * becomes the current characteristic and the current inspection plan entity. Blank names are
 * skipped and a null list changes nothing.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Exceptions;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
	public class CreateExtensionsNode : IFlowExecutable
	{
		#region NodeRepresentations

		private readonly IGetContentListFlowExecutable _ContentNodes;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="CreateExtensionsNode"/> class.
		/// </summary>
		/// <param name="contentNodes"> The content nodes getting the extension names.</param>
		/// <exception cref="ArgumentNullException"></exception>
		public CreateExtensionsNode(IGetContentListFlowExecutable contentNodes)
		{
			_ContentNodes = contentNodes ?? throw new ArgumentNullException(nameof(contentNodes));
		}

		private InspectionPlanTreeItem CreateExtension(InspectionPlanTreeItem parent, CsvCell extensionName)
		{
			if (string.IsNullOrWhiteSpace(extensionName?.Value))
			{
				return parent;
			}
			var extensionsNamePositional = PositionInfoHelper.ToPositionalString(extensionName);
			var parentCharacteristicName = extensionName.Value;
			if (parent.Type == InspectionPlanItemType.Characteristic)
			{
				// Names accumulate down the chain. Under characteristic "C", names ["X", "Y"] give
				// "C.X" and then "C.X.Y", while under a part the first name stays "X".
				parentCharacteristicName = parent.Name + "." + extensionName.Value;
			}
			InspectionPlanTreeItem extension;
			// The lookup key is the qualified name, so it only finds items whose Name was set the
			// same way.
			if (parent.TryGetChild(parentCharacteristicName, out extension))
			{
				extension.FilePositionInfos.AddRange(extensionsNamePositional.GetAbsoluteFilePositions());
			}
			else
			{
				// The positional string keeps the raw cell text and its positions, while Name is
				// overwritten with the qualified form.
				extension = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, extensionsNamePositional)
				{
					Name = parentCharacteristicName
				};
				parent.AddChild(extension);
			}
			return extension;
		}

		/// <summary>
		/// Runs the specified context.
		/// </summary>
		/// <param name="context"> The context.</param>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="CsvFlowException"></exception>
		public void Run(Context context)
		{
			var extensionsNames = _ContentNodes.Run(context);
			if (extensionsNames == null)
			{
				return;
			}
			var currentExtension = context.Scope.CurrentInspectionPlanEntity;
			foreach (var extensionName in extensionsNames)
			{
				currentExtension = CreateExtension(currentExtension, extensionName);
			}
			context.Scope.CurrentCharacteristic = currentExtension;
			context.Scope.CurrentInspectionPlanEntity = currentExtension;
		}
	}
}
