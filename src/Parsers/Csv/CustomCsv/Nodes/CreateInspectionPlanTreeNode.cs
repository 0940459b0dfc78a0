/*
 * Builds the inspection plan entry for the current selection and ties it to a measurement. Run
 * resets the current part and entity to the tree root and lets the content nodes create parts or
 * characteristics beneath it. It fails if none of them moved the current entity away from the
 * root. It then finds or creates the measurement of the resulting part and makes sure that
 * measurement holds a value slot for the resulting entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Exceptions;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
	public class CreateInspectionPlanTreeNode : IFlowExecutable
	{
		private readonly IEnumerable<IFlowExecutable> _ContentNodes;

		public CreateInspectionPlanTreeNode(IEnumerable<IFlowExecutable> contentNodes)
		{
			_ContentNodes = contentNodes ?? throw new ArgumentNullException(nameof(contentNodes));
		}

		public void Run(Context context)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			context.Scope.CurrentInspectionPlanEntity = context.Tree;
			context.Scope.CurrentPart = context.Tree;

			foreach (var contentNode in _ContentNodes)
			{
				contentNode?.Run(context);
			}

			// The message numbers rows from one, so selected rows 3 and 4 are reported as '4, 5'.
			if (context.Scope.CurrentInspectionPlanEntity.Equals(context.Tree))
			{
				var rowOfInspectionPlanElementsThatHasNotBeenCreated = context.Scope.Selection.GetRowIndices();
				throw new CsvFlowException($"No elements have been created for row(s) '{string.Join(", ", rowOfInspectionPlanElementsThatHasNotBeenCreated.Select(i => i + 1))}'. There must be at least one part or characteristic.");
			}

			AddMeasurementForPart(context, context.Scope.CurrentPart);
			CreateAndAddEmptyMeasurementValue(context.Scope.CurrentInspectionPlanEntity, context.Scope.CurrentMeasurement);
		}

		#region Private

		/// <summary>
		/// PartMeasurementMapping on the scope keeps one measurement per part, so later rows that
		/// end at the same part reuse it instead of adding another.
		/// </summary>
		private void AddMeasurementForPart(Context context, InspectionPlanTreeItem part)
		{
			if (context.Scope.PartMeasurementMapping.TryGetValue(part, out var measurementTreeItem))
			{
				context.Scope.CurrentMeasurement = measurementTreeItem;
				return;
			}

			context.Scope.CurrentMeasurement = new MeasurementTreeItem();
			part.AddMeasurement(context.Scope.CurrentMeasurement);
			context.Scope.PartMeasurementMapping.Add(part, context.Scope.CurrentMeasurement);
		}

		/// <summary>
		/// An existing slot is kept, so a value filled earlier for the same entity is not replaced
		/// by an empty one.
		/// </summary>
		private void CreateAndAddEmptyMeasurementValue(InspectionPlanTreeItem node, MeasurementTreeItem measurement)
		{
			if (measurement.MeasurementValues.ContainsKey(node))
			{
				return;
			}
			var measurementValueTreeItem = new MeasurementValueTreeItem();
			measurement.MeasurementValues.Add(node, measurementValueTreeItem);
		}

		#endregion
	}
}
