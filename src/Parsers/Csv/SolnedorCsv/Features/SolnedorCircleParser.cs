/*
 * Turns one circle row into at most two child characteristics of the group. The first is a
 * diameter built from column 9 and tolerated by the text in column 15. The second is a radius from
 * the overridable CreateRadius, tried only for a "cir-c" row with a concentricity operation. The
 * dialect decides the naming, whether actual equals nominal, whether untoleranced children are
 * kept and whether tolerances are copied onto the group. At the end the group is tagged as a
 * circle.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features
{
	class SolnedorCircleParser : SolnedorFeatureParser
	{
		/// <summary>
		/// Returns null here, so no radius is added unless a subclass overrides this.
		/// </summary>
		protected virtual InspectionPlanCharacteristic CreateRadius(InspectionPlanCharacteristic characteristic,
			string[] line, SolnedorCsvParser dialect)
		{
			return null;
		}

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
			// With names appended, a row whose column 1 is "C1" gives "C1.D"; otherwise the name
			// is just "D".
			if (dialect.AppendCoordinateNames)
			{
				diameter.SetName(characteristic.Path, line[1] + ".D");
			}
			else
			{
				diameter.SetName(characteristic.Path, "D");
			}

			diameter[AttributeIds.NOMINAL] = line[9];
			diameter[AttributeIds.ACTUAL] = dialect.MeasuredValuesAreAbsolute ? line[9] : "0";
			diameter[AttributeIds.MEASUREMENT_POINT_ID] = "D";
			bool toleranceApplied = dialect.ApplyTolerance(diameter, line[15], SolnedorToleranceType.LinearSize);

			if (toleranceApplied || dialect.AddCharacteristicsWithoutTolerances)
			{
				result.Add(diameter);
			}

			if (toleranceApplied && dialect.ApplyTolerancesToGroup)
			{
				characteristic[AttributeIds.ToleranceUpperPlus] = diameter[AttributeIds.ToleranceUpperPlus];
				characteristic[AttributeIds.ToleranceLowerMinus] = diameter[AttributeIds.ToleranceLowerMinus];
			}

			if (line[0].ToLower() == "cir-c" && oprType.HasValue &&
			    oprType.Value == CharacteristicOperationType.ConcentricityDeviation)
			{
				InspectionPlanCharacteristic column = this.CreateRadius(characteristic, line, dialect);

				if (column != null)
				{
					result.Add(column);
				}
			}

			characteristic[AttributeIds.ShapeType] = "Circle";

			return result;
		}
	}
}
