/*
 * Supplies import options that are built into the program rather than stored anywhere: Create asks
 * DefaultImportOptionsBuilder for the model of the given format and pairs it with a format-default
 * settings location, so each call yields a new, non-null source.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories
{
    #region using...


    using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation;
    using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;

    #endregion

    public class CompiledInImportOptionsSourceFactory : IImportOptionsSourceFactory
    {
        /// <summary>
        /// This is static so callers can get the compiled-in defaults without an instance; the
        /// interface method below only forwards here.
        /// </summary>
        public static ImportOptionsSource Create(AbstractImportFormat importFormat)
        {
            var location = new FormatDefaultImportSettingsLocation();
            var model = DefaultImportOptionsBuilder.Build(importFormat);

            return new ImportOptionsSource(location, model);
        }

        #region Implementation of IImportOptionsSourceFactory

        public ImportOptionsSource CreateImportOptionsSource(AbstractImportFormat importFormat)
        {
            return Create(importFormat);
        }

        #endregion

        public override string ToString()
        {
            return "CompiledInImportOptionsSourceFactory";
        }
    }
}
