/*
 * Turns one cylinder row into a diameter child from column 9 and a length child from column 10.
 * Both are tolerated by the same column 15 text with the linear-size type. Length is added to the
 * result before diameter, so callers see L then D. Each child is kept only if a tolerance was
 * applied or the dialect keeps untoleranced children, and the group is tagged as a cylinder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features
{
	class SolnedorCylinderParser : SolnedorFeatureParser
	{
		public override IEnumerable<InspectionPlanCharacteristic> Parse(InspectionPlanCharacteristic characteristic,
			string[] line, CharacteristicOperationType? oprType, string[] oprLine, SolnedorCsvParser dialect)
		{
			var result = new List<InspectionPlanCharacteristic>();

			// Diameter
			var diameter = new InspectionPlanCharacteristic
			{
				Uuid = Guid.NewGuid(),
				Attributes = (Attribute[])characteristic.Attributes.Clone()
			};
			diameter.SetName(characteristic.Path, line[1] + ".D");
			diameter[AttributeIds.NOMINAL] = line[9];
			if (dialect.MeasuredValuesAreAbsolute)
			{
				diameter[AttributeIds.ACTUAL] = line[9];
			}
			else
			{
				diameter[AttributeIds.ACTUAL] = "0";
			}
			diameter[AttributeIds.MEASUREMENT_POINT_ID] = "D";
			dialect.ApplyTolerance(diameter, line[15], SolnedorToleranceType.LinearSize);


			// Length
			var length = new InspectionPlanCharacteristic
			{
				Uuid = Guid.NewGuid(),
				Attributes = (Attribute[])characteristic.Attributes.Clone()
			};
			// Length is named from column 1 plus ".L" and gets point id "L", so a row "Z1" yields
			// "Z1.D" and "Z1.L".
			length.SetName(characteristic.Path, line[1] + ".L");
			length[AttributeIds.NOMINAL] = line[10];
			if (dialect.MeasuredValuesAreAbsolute)
			{
				length[AttributeIds.ACTUAL] = line[10];
			}
			else
			{
				length[AttributeIds.ACTUAL] = "0";
			}
			length[AttributeIds.MEASUREMENT_POINT_ID] = "L";
			bool lengthToleranceApplied = dialect.ApplyTolerance(length, line[15], SolnedorToleranceType.LinearSize);

			if (lengthToleranceApplied || dialect.AddCharacteristicsWithoutTolerances)
			{
				result.Add(length);
			}

			// Only this call's result decides whether the diameter is kept.
			bool diameterToleranceApplied = dialect.ApplyTolerance(diameter, line[15], SolnedorToleranceType.LinearSize);

			if (diameterToleranceApplied || dialect.AddCharacteristicsWithoutTolerances)
			{
				result.Add(diameter);
			}

			characteristic[AttributeIds.ShapeType] = "Cylinder";

			return result;
		}
	}
}
