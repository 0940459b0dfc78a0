using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Dialects.Lanromex
{
    /// <summary>
    /// parser for points at CMM Lanromex.
    /// </summary>
    internal class SolnedorPointParserLanromex : SolnedorPointParser
    {
        /// <summary>
        /// Initializes a characteristic based with defaults for the point.
        /// </summary>
        /// <param name="pt">The point to initialize.</param>
        /// <param name="characteristic">The characteristic to source from.</param>
        /// <param name="line">The line to parse.</param>
        /// <param name="oprType">Type of the op.</param>
        /// <param name="oprLine">The op line.</param>
        /// <returns>
        /// The used tolerance type.
        /// </returns>
        protected override SolnedorToleranceType InitialzePoint(InspectionPlanCharacteristic pt, InspectionPlanCharacteristic characteristic, string[] line, CharacteristicOperationType? oprType, string[] oprLine)
        {
            // Points are always named "V" and use the linear position type, ignoring the operation
            // type and op line that the base parser checks.
            pt.SetName(characteristic.Path, "V");
            return SolnedorToleranceType.PositionLinear;
        }
    }
}
