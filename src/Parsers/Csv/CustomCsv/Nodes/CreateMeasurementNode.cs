/*
 * Creates a new measurement on every run and attaches it to the tree root rather than to a part.
 * It makes that measurement current before running the optional child node, so the child sees it.
 */
using System;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
	public class CreateMeasurementNode : IFlowExecutable
	{
		private readonly IFlowExecutable _ExecutableChildNode;

		public CreateMeasurementNode(IFlowExecutable executableChildNode = null)
		{
			_ExecutableChildNode = executableChildNode;
		}

		public void Run(Context context)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			var currentMeasurement = new MeasurementTreeItem();
			context.Tree.AddMeasurement(currentMeasurement);
			context.Scope.CurrentMeasurement = currentMeasurement;

			_ExecutableChildNode?.Run(context);
		}
	}
}
