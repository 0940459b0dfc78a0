using System;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
    /// <summary>
    /// Reduces a list of cells to the last one whose value is not blank, for example ["1.2", "", "
    /// "] gives "1.2".
    /// </summary>
    public class GetLastNotEmptyNode : IGetContentFlowExecutable
    {
        // Private fields ################################################################################################

        /// <summary>
        /// IGetContentListFlowExecutable that defines the flow to get content values for defined column.
        /// </summary>
        private readonly IGetContentListFlowExecutable _ContentListGetterNode;

        /// <summary>
        /// Behavioral constructor.
        /// </summary>
        public GetLastNotEmptyNode(IGetContentListFlowExecutable contentListGetterNode)
        {
            if (contentListGetterNode == null)
            {
                throw new ArgumentNullException(nameof(contentListGetterNode));
            }
            _ContentListGetterNode = contentListGetterNode;
        }

        // IGetContentFlowExecutable Members #############################################################################
        /// <summary>
        /// Execute the logic of node and return last not empty or whitspace content of before defined columns.
        /// </summary>
        /// <returns>CsvCell. Null if nothing is found.</returns>
        public CsvCell Run(Context context)
        {
            // Null entries and whitespace-only values are skipped; the inner getter must not
            // return a null list.
            return _ContentListGetterNode.Run(context).LastOrDefault(content => !string.IsNullOrWhiteSpace(content?.Value));
        }
    }
}
