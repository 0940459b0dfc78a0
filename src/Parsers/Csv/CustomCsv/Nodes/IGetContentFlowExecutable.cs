/*
 * Flow step that reads the context and returns a single CsvCell.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
	public interface IGetContentFlowExecutable
	{
		CsvCell Run(Data.Context context);
	}
}
