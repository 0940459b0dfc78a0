/*
 * Turns one cone row into a single angle child, named from column 1 plus ".A" with its nominal
 * from column 9, and tags the group as a cone.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features
{
	class SolnedorConeParser : SolnedorFeatureParser
	{
		public override IEnumerable<InspectionPlanCharacteristic> Parse(InspectionPlanCharacteristic characteristic,
			string[] line, CharacteristicOperationType? oprType, string[] oprLine, SolnedorCsvParser dialect)
		{
			var result = new List<InspectionPlanCharacteristic>();

			// Angle
			InspectionPlanCharacteristic angle = new InspectionPlanCharacteristic
			{
				Uuid = Guid.NewGuid(),
				Attributes = (Attribute[])characteristic.Attributes.Clone()
			};
			angle.SetName(characteristic.Path, line[1] + ".A");

			angle[AttributeIds.NOMINAL] = line[9];
			// In absolute mode the actual copies the nominal; in relative mode it is stored as
			// "0".
			if (dialect.MeasuredValuesAreAbsolute)
			{
				angle[AttributeIds.ACTUAL] = line[9];
			}
			else
			{
				angle[AttributeIds.ACTUAL] = "0";
			}
			angle[AttributeIds.MEASUREMENT_POINT_ID] = "A";
			// The angle is checked with the linear-size tolerance type and is kept if a tolerance
			// was applied or the dialect keeps untoleranced children.
			bool angleToleranceApplied = dialect.ApplyTolerance(angle, line[15], SolnedorToleranceType.LinearSize);

			if (angleToleranceApplied || dialect.AddCharacteristicsWithoutTolerances)
			{
				result.Add(angle);
			}

			characteristic[AttributeIds.ShapeType] = "Cone";

			return result;
		}
	}
}
