/*
 * Turns one ellipse row into two length children, "L" from column 9 and "L2" from column 10, and
 * tags the group as an ellipse. Both are tolerated by the column 15 text with the linear-size
 * type. Each child is kept only when its tolerance was applied or the dialect keeps untoleranced
 * children, and L is added before L2.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features
{
	class SolnedorEllipseParser : SolnedorFeatureParser
	{
		public override IEnumerable<InspectionPlanCharacteristic> Parse(InspectionPlanCharacteristic characteristic,
			string[] line, CharacteristicOperationType? oprType, string[] oprLine, SolnedorCsvParser dialect)
		{
			var result = new List<InspectionPlanCharacteristic>();

			// Length
			InspectionPlanCharacteristic length = new InspectionPlanCharacteristic
			{
				Uuid = Guid.NewGuid(),
				Attributes = (Attribute[])characteristic.Attributes.Clone()
			};
			// A row whose column 1 is "E1" gives children "E1.L" and "E1.L2".
			length.SetName(characteristic.Path, line[1] + ".L");

			length[AttributeIds.NOMINAL] = line[9];
			if (dialect.MeasuredValuesAreAbsolute)
			{
				length[AttributeIds.ACTUAL] = line[9];
			}
			else
			{
				length[AttributeIds.ACTUAL] = "0";
			}
			length[AttributeIds.MEASUREMENT_POINT_ID] = "L";
			dialect.ApplyTolerance(length, line[15], SolnedorToleranceType.LinearSize);

			// Length 2
			InspectionPlanCharacteristic length2 = new InspectionPlanCharacteristic
			{
				Uuid = Guid.NewGuid(),
				Attributes = (Attribute[])characteristic.Attributes.Clone()
			};

			length2.SetName(characteristic.Path, line[1] + ".L2");

			// The second length reads column 10, as slots do.
			length2[AttributeIds.NOMINAL] = line[10];
			// In relative mode both actuals are "0"; in absolute mode each actual copies its own
			// nominal.
			if (dialect.MeasuredValuesAreAbsolute)
			{
				length2[AttributeIds.ACTUAL] = line[10];
			}
			else
			{
				length2[AttributeIds.ACTUAL] = "0";
			}
			length2[AttributeIds.MEASUREMENT_POINT_ID] = "L2";
			// The result of this call, not the earlier one, decides whether the first length is
			// kept.
			bool lengthToleranceApplied = dialect.ApplyTolerance(length, line[15], SolnedorToleranceType.LinearSize);

			if (lengthToleranceApplied || dialect.AddCharacteristicsWithoutTolerances)
			{
				result.Add(length);
			}

			bool length2ToleranceApplied = dialect.ApplyTolerance(length2, line[15], SolnedorToleranceType.LinearSize);

			if (length2ToleranceApplied || dialect.AddCharacteristicsWithoutTolerances)
			{
				result.Add(length2);
			}

			characteristic[AttributeIds.ShapeType] = "Ellipse";
			return result;
		}
	}
}
