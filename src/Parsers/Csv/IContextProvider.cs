/*
 * Builds the custom CSV Data.Context for a single input source, given an import log for messages.
 */
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv
{
	public interface IContextProvider
	{
		CustomCsv.Data.Context GetContext(IInputSource source, ImportLog importLog);
	}
}
