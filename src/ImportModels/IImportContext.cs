/*
 * Read-only view of the settings for an import: default attributes keyed by ushort, global string
 * variables, the target path and an external log. Both dictionaries are exposed as
 * IReadOnlyDictionary, so consumers cannot change them through this interface.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels
{
	public interface IImportContext
	{
		IReadOnlyDictionary<ushort, object> GetDefaultAttributes();
		IReadOnlyDictionary<string, string> GetGlobalVariables();
		PathInformation GetTargetPath();
		ImportLog GetExternalLog();
	}
}
