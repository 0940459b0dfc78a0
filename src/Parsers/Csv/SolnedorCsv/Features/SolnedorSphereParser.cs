using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features
{
    /// <summary>
    /// Parser for spheres.
    /// </summary>
    internal class SolnedorSphereParser : SolnedorFeatureParser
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

            var c = new InspectionPlanCharacteristic()
            {
                Uuid = System.Guid.NewGuid(),
                Attributes = (Attribute[])characteristic.Attributes.Clone()
            };
            // A sphere yields only a diameter characteristic, taken from the tenth field.
            c.SetName(characteristic.Path, line[1] + ".D");
            c[2100] = line[9];
            if (dialect.MeasuredValuesAreAbsolute)
            {
                c[2101] = line[9];
            }
            else
            {
                c[2101] = "0";
            }
            c[2004] = "D";
            // The diameter never copies its tolerance onto the group, unlike points and slots.
            if (dialect.ApplyTolerance(c, line[15], SolnedorToleranceType.LinearSize) || dialect.AddCharacteristicsWithoutTolerances)
            {
                result.Add(c);
            }

            characteristic[12010] = "Sphere";
            return result;
        }
    }
}
