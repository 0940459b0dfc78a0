/*
 * Runs a sequence of child nodes inside a scope of its own, which is pushed on the context before
 * the first child and popped after the last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
    public class BlockNode : IFlowExecutable
    {
        private readonly List<IFlowExecutable> _ExecutableChildNodes;

        public BlockNode(IEnumerable<IFlowExecutable> executableChildNodes)
        {
            _ExecutableChildNodes = executableChildNodes?.ToList();
        }

        public void Run(Context context)
        {
            if(context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // The scope is pushed even when there are no children, and the early return pops it,
            // so push and pop stay paired.
            context.PushScope();

            if (_ExecutableChildNodes == null)
            {
                context.PopScope();
                return;
            }

            // Null children are skipped; every child sees the scope pushed above.
            foreach (var childNode in _ExecutableChildNodes)
            {
                childNode?.Run(context);
            }

            context.PopScope();
        }
    }
}
