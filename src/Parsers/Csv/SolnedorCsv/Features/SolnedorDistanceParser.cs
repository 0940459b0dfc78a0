/*
 * Turns one distance row into one child characteristic whose name and tolerance type come from the
 * overridable InitializeCharacteristic. The child's nominal comes from column 9 and its tolerance
 * from the column 15 text. When the child is kept and the dialect asks for it, its upper and lower
 * tolerances are copied onto the group.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features
{
	class SolnedorDistanceParser : SolnedorFeatureParser
	{
		/// <summary>
		/// By default the child is named from column 1 plus ".L" and gets the linear-size tolerance
		/// type; subclasses can change both.
		/// </summary>
		protected virtual SolnedorToleranceType InitializeCharacteristic(InspectionPlanCharacteristic distance, InspectionPlanCharacteristic characteristic,
			string[] line, CharacteristicOperationType? oprType, string[] oprLine)
		{
			distance.SetName(characteristic.Path, line[1] + ".L");
			return SolnedorToleranceType.LinearSize;
		}

		public override IEnumerable<InspectionPlanCharacteristic> Parse(InspectionPlanCharacteristic characteristic,
			string[] line, CharacteristicOperationType? oprType, string[] oprLine, SolnedorCsvParser dialect)
		{
			var result = new List<InspectionPlanCharacteristic>();

			var distance = new InspectionPlanCharacteristic
			{
				Uuid = Guid.NewGuid(),
				Attributes = (Attribute[])characteristic.Attributes.Clone()
			};
			SolnedorToleranceType toleranceType = this.InitializeCharacteristic(distance, characteristic, line, oprType, oprLine);
			distance[AttributeIds.NOMINAL] = line[9];
			// Actual equals nominal in absolute mode or when the group's alignment type is "VF" or
			// "VG". For example, a relative "VF" group with nominal 12.5 still gets actual 12.5,
			// while any other relative group gets "0".
			if (dialect.MeasuredValuesAreAbsolute)
			{
				distance[AttributeIds.ACTUAL] = line[9];
			}
			else if (characteristic[AttributeIds.AlignmentType] == "VF" || characteristic[AttributeIds.AlignmentType] == "VG")
			{
				distance[AttributeIds.ACTUAL] = line[9];
			}
			else
			{
				distance[AttributeIds.ACTUAL] = "0";
			}

			distance[AttributeIds.MEASUREMENT_POINT_ID] = "L";

			bool distanceToleranceApplied = dialect.ApplyTolerance(distance, line[15], toleranceType);

			if (distanceToleranceApplied || dialect.AddCharacteristicsWithoutTolerances)
			{
				if (dialect.ApplyTolerancesToGroup)
				{
					characteristic[AttributeIds.ToleranceUpperPlus] = distance[AttributeIds.ToleranceUpperPlus];
					characteristic[AttributeIds.ToleranceLowerMinus] = distance[AttributeIds.ToleranceLowerMinus];
				}
				
				result.Add(distance);
			}

			return result;
		}
	}
}
