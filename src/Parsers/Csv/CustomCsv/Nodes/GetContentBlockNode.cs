/*
 * Returns one cell after running preparation nodes that may change the selection, all within a
 * pushed scope. The setup nodes run in order, with null ones skipped, and then the single getter
 * reads the cell. Popping the scope afterwards discards their selection changes, so only the
 * returned cell reaches the caller. A null setup list is allowed, but a null getter is rejected at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CsvParser = Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
	public class GetContentBlockNode : IGetContentFlowExecutable
	{
		private readonly List<IFlowExecutable> _ExecutableChildNodesBeforeGetterNode;
		private readonly IGetContentFlowExecutable _SingleContentGetterNode;

		public GetContentBlockNode(IEnumerable<IFlowExecutable> executableChildNodesBeforeGetterNode, IGetContentFlowExecutable singleContentGetterNode)
		{
			if (singleContentGetterNode == null)
			{
				throw new ArgumentNullException(nameof(singleContentGetterNode));
			}
			_ExecutableChildNodesBeforeGetterNode = executableChildNodesBeforeGetterNode?.ToList();
			_SingleContentGetterNode = singleContentGetterNode;
		}

		public CsvParser.CsvCell Run(Context context)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}
			context.PushScope();

			if (_ExecutableChildNodesBeforeGetterNode != null)
			{
				foreach (var executableChildNode in _ExecutableChildNodesBeforeGetterNode)
				{
					executableChildNode?.Run(context);
				}
			}
			var result = _SingleContentGetterNode.Run(context);

			context.PopScope();

			return result;
		}
	}
}
