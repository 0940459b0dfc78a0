/*
 * Builds a chain of nested characteristics from a list of names, starting at the scope's current
 * inspection plan entity; each non-blank name becomes, or reuses, a child of the previous item.
 * The deepest item then becomes both the current characteristic and the current inspection plan
 * entity, so later nodes attach below it.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Exceptions;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
	public class CreateCharacteristicsNode : IFlowExecutable
	{
		#region NodeRepresentations

		private readonly IGetContentListFlowExecutable _ContentNodes;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="CreateCharacteristicsNode"/> class.
		/// </summary>
		/// <param name="contentNodes"> The content nodes getting the characteristic names.</param>
		/// <exception cref="ArgumentNullException"></exception>
		public CreateCharacteristicsNode(IGetContentListFlowExecutable contentNodes)
		{
			_ContentNodes = contentNodes ?? throw new ArgumentNullException(nameof(contentNodes));
		}

		private InspectionPlanTreeItem CreateCharacteristic(InspectionPlanTreeItem parent, CsvCell characteristicName)
		{
			// A blank name returns the parent, so the chain continues at the same level. For
			// example, names ["A", "", "B"] under part P give P > A > B.
			if (string.IsNullOrWhiteSpace(characteristicName?.Value))
			{
				return parent;
			}
			var characteristicNamePositional = PositionInfoHelper.ToPositionalString(characteristicName);
			InspectionPlanTreeItem characteristic;
			// The lookup uses the untrimmed cell text, and a reused item gains this occurrence's
			// file positions.
			if (parent.TryGetChild(characteristicNamePositional.GetValue(), out characteristic))
			{
				characteristic.FilePositionInfos.AddRange(characteristicNamePositional.GetAbsoluteFilePositions());
			}
			else
			{
				characteristic = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, characteristicNamePositional);
				parent.AddChild(characteristic);
			}
			return characteristic;

		}

		/// <summary>
		/// Runs the specified context.
		/// </summary>
		/// <param name="context"> The context.</param>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="CsvFlowException"></exception>
		public void Run(Context context)
		{
			var characteristicNames = _ContentNodes.Run(context);
			if (characteristicNames == null)
			{
				// A null list leaves the scope untouched.
				return;
			}
			var currentCharacteristic = context.Scope.CurrentInspectionPlanEntity;
			foreach (var characteristicName in characteristicNames)
			{
				currentCharacteristic = CreateCharacteristic(currentCharacteristic, characteristicName);
			}
			// If every name was blank or the list was empty, this is the starting entity itself,
			// which need not be a characteristic.
			context.Scope.CurrentCharacteristic = currentCharacteristic;
			context.Scope.CurrentInspectionPlanEntity = currentCharacteristic;
		}
	}
}
