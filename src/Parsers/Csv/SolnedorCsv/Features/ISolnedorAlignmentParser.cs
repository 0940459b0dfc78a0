/*
 * Parses alignment entries from the data items of a single line, given its line number and the
 * inspection plan characteristics.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features
{
	public interface ISolnedorAlignmentParser
	{
		void ParseAlignments(IList<SolnedorDataItem> data, int lineNumber, IList<InspectionPlanCharacteristic> characteristics);
	}
}
