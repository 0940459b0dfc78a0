/*
 * Turns one hexagon row into a first length from column 9 and a second length from column 10, and
 * tags the group as a hexagon. Both are tolerated by the column 15 text with the linear-size type.
 * The setup of the first length and the whole second length go through virtual methods, so
 * subclasses can rename the first or replace or drop the second. Each child is kept only when its
 * tolerance was applied or the dialect keeps untoleranced children.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features
{
	class SolnedorHexagonParser : SolnedorFeatureParser
	{
		/// <summary>
		/// Sets the name (column 1 plus ".L"), the nominal and the point id; the actual is left to
		/// Parse.
		/// </summary>
		protected virtual void InitializeLength(InspectionPlanCharacteristic length, InspectionPlanCharacteristic characteristic, string[] line)
		{
			length.SetName(characteristic.Path, line[1] + ".L");
			length[AttributeIds.NOMINAL] = line[9];
			length[AttributeIds.MEASUREMENT_POINT_ID] = "L";
		}

		protected virtual InspectionPlanCharacteristic CreateLength2(InspectionPlanCharacteristic characteristic, string[] line, SolnedorCsvParser dialect)
		{
			// Length 2
			var result = new InspectionPlanCharacteristic
			{
				Uuid = Guid.NewGuid(),
				Attributes = (Attribute[])characteristic.Attributes.Clone()
			};

			result.SetName(characteristic.Path, line[1] + ".L2");
			result[AttributeIds.NOMINAL] = line[10];
			if (dialect.MeasuredValuesAreAbsolute)
			{
				result[AttributeIds.ACTUAL] = line[10];
			}
			else
			{
				result[AttributeIds.ACTUAL] = "0";
			}

			result[AttributeIds.MEASUREMENT_POINT_ID] = "L2";
			
			// Returns null when no tolerance was applied and untoleranced children are not kept;
			// Parse skips a null.
			return dialect.ApplyTolerance(result, line[15], SolnedorToleranceType.LinearSize) || dialect.AddCharacteristicsWithoutTolerances ? result : null;
		}

		public override IEnumerable<InspectionPlanCharacteristic> Parse(InspectionPlanCharacteristic characteristic,
			string[] line, CharacteristicOperationType? oprType, string[] oprLine, SolnedorCsvParser dialect)
		{
			var result = new List<InspectionPlanCharacteristic>();

			// Length
			var length = new InspectionPlanCharacteristic
			{
				Uuid = Guid.NewGuid(),
				Attributes = (Attribute[])characteristic.Attributes.Clone()
			};

			this.InitializeLength(length, characteristic, line);

			length[AttributeIds.NOMINAL] = line[9];
			if (dialect.MeasuredValuesAreAbsolute)
			{
				length[AttributeIds.ACTUAL] = line[9];
			}
			else
			{
				length[AttributeIds.ACTUAL] = "0";
			}
			if (dialect.ApplyTolerance(length, line[15], SolnedorToleranceType.LinearSize) || dialect.AddCharacteristicsWithoutTolerances)
			{
				result.Add(length);
			}

			// Built after the first length, so L precedes L2 in the result.
			var length2 = this.CreateLength2(characteristic, line, dialect);
			if (length2 != null)
			{
				result.Add(length2);
			}

			characteristic[AttributeIds.ShapeType] = "Hexagon";
			return result;
		}
	}
}
