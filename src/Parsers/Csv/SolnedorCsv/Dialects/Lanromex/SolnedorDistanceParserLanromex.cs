using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Dialects.Lanromex
{
    /// <summary>
    /// Parser for distance features at CMM Lanromex.
    /// </summary>
    internal class SolnedorDistanceParserLanromex : SolnedorDistanceParser
    {
        /// <summary>
        /// Initializes a characteristic based with defaults for the tolerance.
        /// </summary>
        /// <param name="distance">The tolerance parser.</param>
        /// <param name="characteristic">The characteristic.</param>
        /// <param name="line">The line.</param>
        /// <param name="oprType">Type of the op.</param>
        /// <param name="oprLine">The op line.</param>
        /// <returns>
        /// The used tolerance type.
        /// </returns>
        protected override SolnedorToleranceType InitializeCharacteristic(InspectionPlanCharacteristic distance, InspectionPlanCharacteristic characteristic, string[] line, CharacteristicOperationType? oprType, string[] oprLine)
        {
            // Every distance is named "V" under its group instead of a feature-based name, and is
            // toleranced as a linear size.
            distance.SetName(characteristic.Path, "V");

            return SolnedorToleranceType.LinearSize;
        }
    }
}
