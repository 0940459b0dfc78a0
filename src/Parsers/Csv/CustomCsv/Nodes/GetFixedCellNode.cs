using Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
    /// <summary>
    /// Always returns the same configured cell instance, or an empty cell when none was given, so
    /// callers never get null.
    /// </summary>
    public class GetFixedCellNode : IGetContentFlowExecutable
    {
        // Private fields ################################################################################################

        /// <summary>
        /// Fixed cell that will be returned when node is executed.
        /// </summary>
        private readonly CsvCell _Cell;

        /// <summary>
        /// Behavioral constructor.
        /// </summary>
        public GetFixedCellNode(CsvCell cell)
        {
            _Cell = cell;
        }
        // IGetContentFlowExecutable Members #############################################################################
        /// <summary>
        /// Execute the logic of node and return defined fixed cell.
        /// </summary>
        /// <returns>CsvCell. Never returns null, but returns empty CsvCell if defined fixed cell is null.</returns>
        public CsvCell Run(Context context)
        {
            return _Cell ?? new CsvCell(string.Empty);
        }
    }
}
