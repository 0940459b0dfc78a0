/*
 * Finds or creates a characteristic directly under the tree root, named by the getter node's cell,
 * and makes it the scope's current characteristic. It then runs the optional child node, which
 * therefore works on that characteristic. A blank name is an error here, not a skip.
 */
using System;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Exceptions;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
	public class CreateCharacteristicNode : IFlowExecutable
	{
		#region NodeRepresentations

		private readonly IFlowExecutable _ExecutableChildNode;
		private readonly IGetContentFlowExecutable _CharacteristicNameGetterNode;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="CreateCharacteristicNode"/> class.
		/// </summary>
		/// <param name="characteristicNameGetterNode"> The characteristic name getter node.</param>
		/// <param name="executableChildNode"> The child node (optional).</param>
		/// <exception cref="ArgumentNullException"></exception>
		public CreateCharacteristicNode(IGetContentFlowExecutable characteristicNameGetterNode, IFlowExecutable executableChildNode = null)
		{
			_CharacteristicNameGetterNode = characteristicNameGetterNode ?? throw new ArgumentNullException(nameof(characteristicNameGetterNode));
			_ExecutableChildNode = executableChildNode;
		}

		/// <summary>
		/// Runs the specified context.
		/// </summary>
		/// <param name="context"> The context.</param>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="CsvFlowException"></exception>
		public void Run(Context context)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			var name = _CharacteristicNameGetterNode.Run(context);
			if (string.IsNullOrWhiteSpace(name?.Value))
			{
				throw new CsvFlowException(context.Scope.Selection != null && context.Scope.Selection.GetRowIndices().IsSingle()
					? $"No characteristic name was found in column {context.Scope.Selection.GetColumnIndices().Last() + 1} on line {context.Scope.Selection.GetRowIndices().Last() + 1}."
					: "No characteristic name was found.");
			}

			var variableValuePositional = PositionInfoHelper.ToPositionalString(name);

			InspectionPlanTreeItem characteristic;
			// The lookup uses the untrimmed cell text. A repeated name reuses the existing item
			// and appends this occurrence's file positions to it.
			if (context.Tree.TryGetChild(variableValuePositional.GetValue(), out characteristic))
			{
				characteristic.FilePositionInfos.AddRange(variableValuePositional.GetAbsoluteFilePositions());
			}
			else
			{
				characteristic = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, variableValuePositional);
				context.Tree.AddChild(characteristic);
			}
			
			// Only CurrentCharacteristic is set and CurrentInspectionPlanEntity is left unchanged.
			// It must be set before the child node runs.
			context.Scope.CurrentCharacteristic = characteristic;

			_ExecutableChildNode?.Run(context);
		}
	}
}
