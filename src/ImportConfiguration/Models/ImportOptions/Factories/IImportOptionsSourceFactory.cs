/*
 * Declares a factory that builds an ImportOptionsSource for a given AbstractImportFormat.
 */
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories {
	public interface IImportOptionsSourceFactory {
		ImportOptionsSource CreateImportOptionsSource(AbstractImportFormat importFormat);
	}
}
