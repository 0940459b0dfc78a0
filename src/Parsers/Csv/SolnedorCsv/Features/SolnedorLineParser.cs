/*
 * Marks the group characteristic as a line shape and returns an empty list, so a line row adds no
 * child characteristics; the row, operation and dialect are not read.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features
{
	class SolnedorLineParser : SolnedorFeatureParser
	{
		public override IEnumerable<InspectionPlanCharacteristic> Parse(InspectionPlanCharacteristic characteristic,
			string[] line, CharacteristicOperationType? oprType, string[] oprLine, SolnedorCsvParser dialect)
		{
			characteristic[AttributeIds.ShapeType] = "Line";

			return new List<InspectionPlanCharacteristic>();
		}
	}
}
