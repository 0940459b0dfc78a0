using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Dialects.Lanromex
{
    /// <summary>
    /// Parser for slots at CMM Lanromex.
    /// </summary>
    internal class SolnedorSlotParserLanromex : SolnedorSlotParser
    {
        /// <summary>
        /// Gets the name for the L coordinate.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns>The name for the given coordinate.</returns>
        protected override string GetLengthName(string[] line)
        {
            // The first slot length is always named "B", independent of the feature name.
            return "B";
        }

        /// <summary>
        /// Gets the name for the L2 coordinate.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns>The name for the given coordinate.</returns>
        protected override string GetLength2Name(string[] line)
        {
            // The second length joins "L" directly to the feature name without a dot.
            return line[1] + "L";
        }
    }
}
