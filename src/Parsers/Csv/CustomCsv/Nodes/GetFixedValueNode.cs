using Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
    /// <summary>
    /// Wraps a configured string as a cell without a token; a blank value yields null, so nodes
    /// such as GetLastNotEmptyNode treat it as "not found".
    /// </summary>
    public class GetFixedValueNode : IGetContentFlowExecutable
    {
        // Private fields ################################################################################################

        /// <summary>
        /// Fixed value that will be returned when node is executed.
        /// </summary>
        private readonly string _FixedValue;

        /// <summary>
        /// Behavioral constructor.
        /// </summary>
        public GetFixedValueNode(string fixedValue)
        {
            _FixedValue = fixedValue;
        }

        // IGetContentFlowExecutable Members #############################################################################
        /// <summary>
        /// Execute the logic of node and return defined fixed value.
        /// </summary>
        /// <returns>CsvCell of before defined fixed value. Null if defined fixed value is null, an empty string or whitespace.</returns>
        public CsvCell Run(Context context)
        {
            return string.IsNullOrWhiteSpace(_FixedValue) ? null : new CsvCell(_FixedValue);
        }
    }
}
