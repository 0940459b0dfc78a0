using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features
{
    /// <summary>
    /// Parser for point features
    /// </summary>
    internal class SolnedorPointParser : SolnedorFeatureParser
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
        protected virtual SolnedorToleranceType InitialzePoint(InspectionPlanCharacteristic pt, InspectionPlanCharacteristic characteristic, string[] line, CharacteristicOperationType? oprType, string[] oprLine)
        {
            // The position name and tolerance type are used only for a PositionOnly operation
            // whose fifth op-line field has more than one character; every other case, including
            // no operation at all, yields the nominal characteristic.
            if (oprType.HasValue && oprType.Value == CharacteristicOperationType.PositionOnly && oprLine[4].Length > 1)
            {
                // create Position Characteristics
                pt.SetName(characteristic.Path, line[1] + ".P");
                return SolnedorToleranceType.PositionTolerance;
            }

            // create Nominal Characteristics
            // do not set tolerance, tolerances are only valid on position
            pt.SetName(characteristic.Path, line[1] + ".N");
            // Nominal characteristics get the linear position type, so any tolerance applied later
            // treats them as plain coordinates rather than as a position zone.
            return SolnedorToleranceType.PositionLinear;
        }

        /// <summary>
        /// Parses the specified characteristic.
        /// </summary>
        /// <param name="characteristic">The characteristic.</param>
        /// <param name="line">The line.</param>
        /// <param name="oprType">Type of the op.</param>
        /// <param name="oprLine">The op line.</param>
        /// <param name="dialect">dialect to use</param>
        public override IEnumerable<InspectionPlanCharacteristic> Parse(InspectionPlanCharacteristic characteristic, string[] line, CharacteristicOperationType? oprType, string[] oprLine, SolnedorCsvParser dialect)
        {
            var result = new List<InspectionPlanCharacteristic>();

            // Each child gets a fresh Uuid and its own copy of the parent's attribute array, so
            // later writes to the child never reach the parent's attributes.
            var pt = new InspectionPlanCharacteristic()
            {
                Uuid = System.Guid.NewGuid(),
                Attributes = (Attribute[])characteristic.Attributes.Clone(),
            };

            var toleranceType = InitialzePoint(pt, characteristic, line, oprType, oprLine);
            // With relative measured values the point's nominal and measured fields are both zero;
            // with absolute values they stay unset here.
            if (!dialect.MeasuredValuesAreAbsolute)
            {
                pt[2100] = "0";
                pt[2101] = "0";
            }

            pt[2004] = "N";
            var anyTolerance = dialect.ApplyTolerance(pt, line[15], toleranceType);
            // A point without any tolerance is dropped unless the dialect asks to keep
            // untoleranced characteristics.
            if (anyTolerance || dialect.AddCharacteristicsWithoutTolerances)
            {
                result.Add(pt);
            }

            // The group takes the point's tolerance fields; if the position characteristic below
            // also applies, it overwrites them, so the last applied tolerance wins.
            if (anyTolerance && dialect.ApplyTolerancesToGroup)
            {
                characteristic[2112] = pt[2112];
                characteristic[2113] = pt[2113];
            }

            // The extra "V" characteristic always has zero nominal and measured values and is
            // added only when its surface profile tolerance applies, regardless of the
            // keep-untoleranced setting.
            if (dialect.ToleratePosition)
            {
                var pos = new InspectionPlanCharacteristic()
                {
                    Uuid = System.Guid.NewGuid(),
                    Attributes = (Attribute[])characteristic.Attributes.Clone(),
                };
                pos.SetName(characteristic.Path, "V");
                pos[2100] = "0";
                pos[2101] = "0";

                if (dialect.ApplyTolerance(pos, line[15], SolnedorToleranceType.PositionSurfaceProfile))
                {
                    result.Add(pos);
                    if (dialect.ApplyTolerancesToGroup)
                    {
                        characteristic[2112] = pos[2112];
                        characteristic[2113] = pos[2113];
                    }
                }
            }

            // The parent is tagged as a point even when no child characteristic is returned.
            characteristic[12010] = "Point";

            return result;
        }
    }
}
