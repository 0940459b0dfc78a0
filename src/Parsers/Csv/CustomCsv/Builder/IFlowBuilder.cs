/*
 * Builds an IFlowExecutable, which is then Run against a Data.Context.
 */
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Builder
{
	public interface IFlowBuilder
	{
		IFlowExecutable Build();
	}
}
