/*
 * Marks the group characteristic as a plane shape and returns an empty list, so a plane row adds
 * no child characteristics; the row, operation and dialect are not read.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;
using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features
{
	class SolnedorPlaneParser : SolnedorFeatureParser
	{
		public override IEnumerable<InspectionPlanCharacteristic> Parse(InspectionPlanCharacteristic characteristic,
			string[] line, CharacteristicOperationType? oprType, string[] oprLine, SolnedorCsvParser dialect)
		{
			characteristic[AttributeIds.ShapeType] = "Plane";

			return new List<InspectionPlanCharacteristic>();
		}
	}
}
