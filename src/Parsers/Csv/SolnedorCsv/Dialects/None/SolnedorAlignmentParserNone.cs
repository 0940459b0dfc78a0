using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Dialects.None
{
    /// <summary>
    /// Alignment parser that does not parse any alignments.
    /// </summary>
    internal class SolnedorAlignmentParserNone : ISolnedorAlignmentParser
    {
        /// <summary>
        /// Parses the alignments from the given file.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="lineNumber">The line number of the line which is currently parsed.</param>
        /// <param name="characteristics">The characteristics.</param>
        public void ParseAlignments(IList<SolnedorDataItem> data, int lineNumber,
            IList<InspectionPlanCharacteristic> characteristics)
        {
        }
    }
}
