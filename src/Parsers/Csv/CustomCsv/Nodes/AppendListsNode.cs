/*
 * Joins the cells returned by several list-producing nodes into one new list, in the order the
 * nodes were given, all run against the same context.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
    public class AppendListsNode : IGetContentListFlowExecutable
    {
        public AppendListsNode(IEnumerable<IGetContentListFlowExecutable> getListNodes)
        {
            // Copies the nodes into a list once; a null sequence leaves the field null.
            _GetListNodes = getListNodes?.ToList();
        }

        public List<CsvCell> Run(Context context)
        {
            var list = new List<CsvCell>();

            // With no nodes the result is an empty list, never null; null nodes and null results
            // are skipped.
            if(_GetListNodes == null)
            {
                return list;
            }

            foreach (var node in _GetListNodes)
            {
                var result = node?.Run(context);

                if (result != null)
                {
                    list.AddRange(result);
                }
            }

            return list;
        }

        #region Fields

        private readonly List<IGetContentListFlowExecutable> _GetListNodes;

        #endregion
    }
}
