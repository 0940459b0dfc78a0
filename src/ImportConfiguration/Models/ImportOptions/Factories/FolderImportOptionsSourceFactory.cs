namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories
{
    #region using...

    using System;
    using System.Collections.Generic;
    using System.IO;

    using log4net;

    using Newtonsoft.Json.Linq;

    using Zenlelio.WELVIREL.PiWeb.Common.Environment;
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
    /// folder path.
    /// </summary>
    public class FolderImportOptionsSourceFactory : IImportOptionsSourceFactory
    {
        private static readonly ILog _ApplicationLogger = LogManager.GetLogger("SystemDefaultImportOptionsSourceFactory");

        #region Fields

        private readonly string _FolderPath;

        private readonly EnumSettingDirs? _Location;

        /// <summary>
        /// Maps each settings scope to its ImportOptions folder; the scope constructor throws
        /// KeyNotFoundException for any scope not listed.
        /// </summary>
        private readonly Dictionary<EnumSettingDirs, string> _ImportSettingsDirMap = new Dictionary<EnumSettingDirs, string>
        {
            { EnumSettingDirs.UserDefault, Directories.PiWebUserSettingsDir + @"\ImportOptions\" },
            { EnumSettingDirs.SystemDefault, Directories.PiWebAllUserSettingsDir + @"\ImportOptions\" },
            { EnumSettingDirs.DistributedDefault, Directories.PiWebGlobalSettingsDir + @"\ImportOptions\" }
        };

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderImportOptionsSourceFactory"/> class
        /// by passing the scope of the folder.
        /// </summary>
        /// <param name="scope">The scope of the folder should be one of <see cref="EnumSettingDirs"/>.</param>
        public FolderImportOptionsSourceFactory(EnumSettingDirs scope)
        {
            this._Location = scope;
            // Resolved once at construction, so later changes to the settings directories are not
            // seen.
            this._FolderPath = this._ImportSettingsDirMap[scope];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderImportOptionsSourceFactory"/> class
        /// by passing the path of the folder.
        /// </summary>
        /// <param name="folderPath">The path of the folder.</param>
        public FolderImportOptionsSourceFactory(string folderPath)
        {
            if (folderPath == null)
            {
                throw new ArgumentNullException("folderPath");
            }

            this._Location = null;
            this._FolderPath = folderPath;
        }

        #region Instance Management

        public override string ToString()
        {
            return "SystemDefaultImportOptionsSourceFactory";
        }

        #endregion

        #region Implementation of methods

        public ImportOptionsSource CreateImportOptionsSource(AbstractImportFormat importFormat)
        {
            if (importFormat == null)
            {
                throw new ArgumentNullException("importFormat");
            }

            // The file name is derived from the format, e.g. identifier "Xyz" gives
            // "<folder>\Xyz.ImportOptions".
            var fileName = Path.Combine(Path.GetFullPath(this._FolderPath), importFormat.FormatIdentifier + ".ImportOptions");

            // without a scope use a plain file system location, otherwise a default location (e.g. user default)
            IImportSettingsLocation location = this._Location == null ? new FileSystemImportSettingsLocation(fileName) : new DefaultImportSettingsLocation(this._Location.Value, fileName);

            try
            {
                // A missing file is not an error here: null lets a hierarchic factory try the next
                // source.
                if (!File.Exists(fileName))
                {
                    return null;
                }

                var upgradeHandler = new ImportOptionsUpgradeHandler();

                var streamConverter = new ZipStreamConverter("Options.json", new TextJsonStreamConverter());
                var location2 = new FileConfigurationLocation(fileName, streamConverter);

                var storage = new ConfigurationStorage(upgradeHandler);
                storage.AddLocation(location2);

                // Any exception other than ConfigException, for example an I/O error, propagates
                // without being wrapped.
                var model = storage.LoadConfigurationTree();

                return new ImportOptionsSource(location, model);
            }
            catch (ConfigException exception)
            {
                var message = string.Format("Unable to read parser options: {0}", location.GetLocationFileDescription());
                _ApplicationLogger.Error(message, exception);
                throw new ImportOptionsReadException(message, location, exception);
            }
        }

        #endregion
    }
}
