/*
 * Makes the measured value for the current characteristic, within the current measurement, the
 * active one, then runs the optional child node. A new empty value is created only when the
 * measurement has none for that characteristic. A measurement must already be current, for example
 * one set by CreateMeasurementNode or CreateInspectionPlanTreeNode.
 */
using System;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
	public class CreateMeasuredValueNode : IFlowExecutable
	{
		private readonly IFlowExecutable _ExecutableChildNode;

		public CreateMeasuredValueNode(IFlowExecutable executableChildNode = null)
		{
			_ExecutableChildNode = executableChildNode;
		}

		public void Run(Context context)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			if (context.Scope.CurrentMeasurement == null)
			{
				throw new NullReferenceException("No current measurement was defined. Without measurement, no new measured values can be created.");
			}


			if (!context.Scope.CurrentMeasurement.MeasurementValues.TryGetValue(context.Scope.CurrentCharacteristic, out var measurementValueItem))
			{
				measurementValueItem = new MeasurementValueTreeItem();
				context.Scope.CurrentMeasurement.MeasurementValues.Add(context.Scope.CurrentCharacteristic, measurementValueItem);
			}

			context.Scope.CurrentMeasuredValue = measurementValueItem;

			_ExecutableChildNode?.Run(context);
		}
	}
}
