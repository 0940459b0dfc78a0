/*
 * Flow step that returns a list of CsvCell values from the context; it is the list counterpart of
 * IGetContentFlowExecutable.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
	public interface IGetContentListFlowExecutable
	{
		List<CsvCell> Run(Data.Context context);
	}
}
