/*
 * Loads import options from one fixed file path, whatever format is requested beyond a null check.
 * Create reads the file as a zip archive whose Options.json entry holds JSON text. It loads that
 * entry through a ConfigurationStorage with the upgrade handler and this single location, then
 * wraps the resulting tree with a file-system settings location. A null tree and framework read
 * errors are both logged and raised as ImportOptionsReadException instead of being returned as
 * null.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories
{
    #region using...

    using System;

    using log4net;

    using Newtonsoft.Json.Linq;

    using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework;
    using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.ConfigurationLocations;
    using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.Exceptions;
    using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.StreamConverters;
    using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories.Exceptions;
    using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation;
    using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;

    #endregion

    /// <summary>
    /// A import option factory which creates an import option source for a specified
    /// file path.
    /// </summary>
    public class FileImportOptionsSourceFactory : IImportOptionsSourceFactory
    {
        private static readonly ILog _ApplicationLogger = LogManager.GetLogger("FileImportOptionsSourceFactory");

        private readonly string _FilePath;

        public FileImportOptionsSourceFactory(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            this._FilePath = filePath;
        }

        public static ImportOptionsSource Create(string fileName)
        {
            ImportOptionsSource result;
            // location names the file in error messages and in the returned source, while
            // location2 is the framework's reading location for the same path.
            var location = new FileSystemImportSettingsLocation(fileName);

            try
            {
                var upgradeHandler = new ImportOptionsUpgradeHandler();

                var streamConverter = new ZipStreamConverter("Options.json", new TextJsonStreamConverter());
                var location2 = new FileConfigurationLocation(fileName, streamConverter);

                // The storage holds only this one location, so LoadConfigurationTree reads solely
                // from the given file, with the upgrade handler passed in.
                var storage = new ConfigurationStorage(upgradeHandler);
                storage.AddLocation(location2);

                var model = storage.LoadConfigurationTree();
                // A null tree is reported as a missing file and turned into an exception, so this
                // method never returns null, unlike the folder-based factory.
                if (model != null)
                {
                    result = new ImportOptionsSource(location, model);
                }
                else
                {
                    var message = string.Format("The configuration file does not exist: {0}", location.GetLocationFileDescription());
                    _ApplicationLogger.Error(message);
                    throw new ImportOptionsReadException(message, location, null);
                }
            }
            catch (ConfigException exception)
            {
                // Framework read failures are logged with the original exception and rethrown as
                // ImportOptionsReadException, carrying the location and the cause.
                var message = string.Format("Unable to read parser options: {0}", location.GetLocationFileDescription());
                _ApplicationLogger.Error(message, exception);
                throw new ImportOptionsReadException(message, location, exception);
            }

            return result;
        }

        #region Implementation of IImportOptionsFactory

        /// <summary>
        /// Creates a new import option source for the given format.
        /// </summary>
        /// <param name="importFormat">The import format for which a import option source should be provided.</param>
        /// <returns>An import option source or null if no import option source is available.</returns>
        public ImportOptionsSource CreateImportOptionsSource(AbstractImportFormat importFormat)
        {
            if (importFormat == null)
            {
                throw new ArgumentNullException("importFormat");
            }

            // The format is only checked for null; the same file is loaded for every format.
            return Create(this._FilePath);
        }

        #endregion

        public override string ToString()
        {
            return string.Format("InspectionPlanModelImportOptionsSourceFactory[{0}]", _FilePath);
        }
    }
}
