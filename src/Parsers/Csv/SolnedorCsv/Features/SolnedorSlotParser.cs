using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features
{
    /// <summary>
    /// Parser for slots
    /// </summary>
    internal class SolnedorSlotParser : SolnedorFeatureParser
    {
        /// <summary>
        /// Gets the name for the L coordinate.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns>The name for the given coordinate.</returns>
        protected virtual string GetLengthName(string[] line)
        {
            // The feature name from the second field plus ".L" names the first length; dialects
            // may override it.
            return line[1] + ".L";
        }

        /// <summary>
        /// Gets the name for the L2 coordinate.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns>The name for the given coordinate.</returns>
        protected virtual string GetLength2Name(string[] line)
        {
            return line[1] + ".L2";
        }

        /// <summary>
        /// Parses the specified characteristic.
        /// NOTE: this function will modifiy the characteristic.
        /// </summary>
        /// <param name="characteristic">The characteristic.</param>
        /// <param name="line">The line.</param>
        /// <param name="oprType">Type of the op.</param>
        /// <param name="oprLine">The op line.</param>
        /// <param name="dialect">dialect to use</param>
        public override IEnumerable<InspectionPlanCharacteristic> Parse(InspectionPlanCharacteristic characteristic, string[] line, CharacteristicOperationType? oprType, string[] oprLine, SolnedorCsvParser dialect)
        {
            var result = new List<InspectionPlanCharacteristic>();

            var l = new InspectionPlanCharacteristic()
            {
                Uuid = System.Guid.NewGuid(),
                Attributes = (Attribute[])characteristic.Attributes.Clone()
            };
            l.SetName(characteristic.Path, GetLengthName(line));
            // The first length comes from the tenth field; with relative values the measured field
            // is zero so the value acts only as nominal.
            l[2100] = line[9];
            if (dialect.MeasuredValuesAreAbsolute)
            {
                l[2101] = line[9];
            }
            else
            {
                l[2101] = "0";
            }
            l[2004] = "L";
            bool anyTolerance = dialect.ApplyTolerance(l, line[15], SolnedorToleranceType.LinearSize);

            if (anyTolerance || dialect.AddCharacteristicsWithoutTolerances) result.Add(l);

            // When both lengths carry tolerances, the group ends up with the second length's
            // tolerance fields because it is applied last.
            if (anyTolerance && dialect.ApplyTolerancesToGroup)
            {
                characteristic[2112] = l[2112];
                characteristic[2113] = l[2113];
            }

            var l2 = new InspectionPlanCharacteristic()
            {
                Uuid = System.Guid.NewGuid(),
                Attributes = (Attribute[])characteristic.Attributes.Clone()
            };
            l2.SetName(characteristic.Path, GetLength2Name(line));
            l2[2100] = line[10];
            if (dialect.MeasuredValuesAreAbsolute)
            {
                l2[2101] = line[10];
            }
            else
            {
                l2[2101] = "0";
            }
            l2[2004] = "L2";
            // The second length uses the slot-length tolerance type, so it can resolve to a
            // different limit than the first length from the same tolerance name.
            bool anyTolerance2 = dialect.ApplyTolerance(l2, line[15], SolnedorToleranceType.LinearSizeSltLength);

            if (anyTolerance2 || dialect.AddCharacteristicsWithoutTolerances) result.Add(l2);

            if (anyTolerance2 && dialect.ApplyTolerancesToGroup)
            {
                characteristic[2112] = l2[2112];
                characteristic[2113] = l2[2113];
            }

            characteristic[12010] = "Slot";
            return result;
        }
    }
}
