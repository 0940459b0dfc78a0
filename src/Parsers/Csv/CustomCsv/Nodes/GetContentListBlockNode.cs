using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
    /// <summary>
    /// Runs setup nodes and then a list getter inside a scope of its own, so selection changes made
    /// by the setup nodes do not leak to later definitions.
    /// </summary>
    public class GetContentListBlockNode : IGetContentListFlowExecutable
    {
        // Private fields ################################################################################################

        /// <summary>
        /// List of <see cref="IFlowExecutable"/> before main execution node.
        /// </summary>
        private readonly List<IFlowExecutable> _ExecutableChildNodesBeforeGetterNode;

        /// <summary>
        /// IGetContentListFlowExecutable that defines the flow to get content values for defined column.
        /// </summary>
        private readonly IGetContentListFlowExecutable _ContentListGetterNode;

        /// <summary>
        /// Behavioral constructor.
        /// </summary>
        public GetContentListBlockNode(IEnumerable<IFlowExecutable> executableChildNodesBeforeGetterNode, IGetContentListFlowExecutable contentListGetterNode)
        {
            if (contentListGetterNode == null)
            {
                throw new ArgumentNullException(nameof(contentListGetterNode));
            }
            // A null sequence of setup nodes is allowed and means the getter runs directly.
            _ExecutableChildNodesBeforeGetterNode = executableChildNodesBeforeGetterNode?.ToList();
            _ContentListGetterNode = contentListGetterNode;
        }

        // IGetContentListFlowExecutable Members #########################################################################
        /// <summary>
        /// Execute the logic of node and return contents of before defined column.
        /// </summary>
        /// <returns>CsvCells of query.</returns>
        public List<CsvCell> Run(Context context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            // Push and pop must stay paired; an exception from a child node leaves the pushed
            // scope in place because there is no finally.
            context.PushScope();
            if (!_ExecutableChildNodesBeforeGetterNode.IsNullOrEmpty())
            {
                foreach (IFlowExecutable node in _ExecutableChildNodesBeforeGetterNode)
                {
                    // Null entries in the setup list are skipped, not treated as errors.
                    node?.Run(context);
                }
            }
            List<CsvCell> result = _ContentListGetterNode.Run(context);
            context.PopScope();
            return result;
        }
    }
}
