/*
 * A flow step that is run for its effect on the shared Data.Context.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
	public interface IFlowExecutable
	{
		void Run(Data.Context context);
	}
}
