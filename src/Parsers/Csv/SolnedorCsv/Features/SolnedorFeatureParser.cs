/*
 * Base for shape parsers: each turns a group characteristic and its CSV row, read through the
 * dialect, into child characteristics.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features
{
	abstract class SolnedorFeatureParser
	{
		public abstract IEnumerable<InspectionPlanCharacteristic> Parse(InspectionPlanCharacteristic characteristic,
			string[] line, CharacteristicOperationType? oprType, string[] oprLine, SolnedorCsvParser dialect);
	}
}
