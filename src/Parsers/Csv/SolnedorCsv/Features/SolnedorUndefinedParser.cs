/*
 * Turns a feature line of unknown type into two length children, named from field 1 with suffixes
 * .L and .L2, each starting from a copy of the parent's attribute array. Each child takes its 2110
 * and 2111 limits from the dialect's tolerance table entry named in field 15. Both children are
 * returned, and the parent is marked 12010 = "Undefined".
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features
{
    /// <summary>
    /// Parser for undefined values.
    /// </summary>
    internal class SolnedorUndefinedParser : SolnedorFeatureParser
    {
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
            l.SetName(characteristic.Path, line[1] + ".L");
            l[2100] = line[9];
            // Absolute dialects copy the field into 2101 as well; otherwise 2101 is "0", so field
            // 9 "12.5" gives 2100 "12.5" and 2101 "0".
            if (dialect.MeasuredValuesAreAbsolute)
            {
                l[2101] = line[9];
            }
            else
            {
                l[2101] = "0";
            }
            l[2004] = "L";
            // Limits come straight from the table, not through the dialect's ApplyTolerance, so
            // only 2110 and 2111 are written, and an unknown name leaves them unset.
            if (dialect.Tolerances.ContainsKey(line[15]))
            {
                var t = dialect.Tolerances[line[15]];
                l[2110] = dialect.GetLowerTolerance(t, SolnedorToleranceType.LinearSize);
                l[2111] = dialect.GetUpperTolerance(t, SolnedorToleranceType.LinearSize);
            }

            var l2 = new InspectionPlanCharacteristic()
            {
                Uuid = System.Guid.NewGuid(),
                Attributes = (Attribute[])characteristic.Attributes.Clone()
            };
            l2.SetName(characteristic.Path, line[1] + ".L2");
            // The second length reads the eleventh field, as slots do.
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
            if (dialect.Tolerances.ContainsKey(line[15]))
            {
                var t = dialect.Tolerances[line[15]];
                // The second length also uses LinearSize, not the LinearSizeSltLength type the
                // slot parser uses for its second length.
                l2[2110] = dialect.GetLowerTolerance(t, SolnedorToleranceType.LinearSize);
                l2[2111] = dialect.GetUpperTolerance(t, SolnedorToleranceType.LinearSize);
            }

            characteristic[12010] = "Undefined";
            // Both children are added even without a tolerance, unlike the slot parser, and
            // nothing is copied to the parent's 2112 and 2113.
            result.Add(l);
            result.Add(l2);
            return result;
        }
    }
}
