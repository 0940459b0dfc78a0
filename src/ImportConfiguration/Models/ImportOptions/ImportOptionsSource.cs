/*
 * Holds one import-options configuration as a JSON tree, together with the location it belongs to,
 * and checks that tree once, at construction. Version, format and full deserialization are checked
 * separately, and each failure is kept as its own exception, so callers can report every problem
 * at once. Accessors that need the deserialized options throw unless all three checks passed. The
 * "copy" methods return clones or build new sources, so the stored tree and options are not
 * changed from outside.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions
{
    using System;

    using ImportSettingsLocation;
    using Factories.Exceptions;
    using ImportFormats;
    using Newtonsoft.Json.Linq;

    using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework;

    using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
    using Zenlelio.WELVIREL.PiWeb.Serialization.Json;
    using Zenlelio.WELVIREL.PiWeb.Serialization.Json.Linq;

    public class ImportOptionsSource
    {
        #region private fields

        private readonly IImportSettingsLocation _Location;
        /// <summary>
        /// Private to this instance: the tree is deep-cloned on the way in and on the way out.
        /// </summary>
        private readonly JToken _ConfigurationTree;

        private bool _ValidVersion;
        private Version? _ConfigVersion;
        private AbstractImportFormat? _ImportFormat;
        private bool _ValidConfiguration;
        private ImportOptionsBase? _ImportOptions;
        private Exception? _DeserializationException;
        private ImportOptionsException? _VersionException;
        private ImportOptionsException? _FormatException;

        #endregion

        #region constructors

        /// <summary>
        /// Deep-cloning the tree means later edits to the caller's tree cannot change a source that
        /// has already been validated.
        /// </summary>
        public ImportOptionsSource(IImportSettingsLocation location, JToken configurationTree)
        {
            if (location == null)
                throw new ArgumentNullException(nameof(location));

            if (configurationTree == null)
                throw new ArgumentNullException(nameof(configurationTree));

            _Location = location;
            _ConfigurationTree = configurationTree.DeepClone();

            DeserializeAndValidateTree();
        }

        /// <summary>
        /// Turns the instance into a tree first, so both constructors go through the same
        /// tree-based validation.
        /// </summary>
        public ImportOptionsSource(IImportSettingsLocation location, ImportOptionsBase configurationInstance)
        {
            if (location == null)
                throw new ArgumentNullException(nameof(location));

            if (configurationInstance == null)
                throw new ArgumentNullException(nameof(configurationInstance));

            _Location = location;

            var storage = new ConfigurationStorage(new ImportOptionsUpgradeHandler());
            _ConfigurationTree = storage.CreateObjectTree(configurationInstance);

            DeserializeAndValidateTree();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Each stage has its own try block, so a bad version does not stop the format and
        /// deserialization checks. `_ValidConfiguration` starts true and is cleared by any stage
        /// that fails.
        /// </summary>
        private void DeserializeAndValidateTree()
        {
            _ValidConfiguration = true;

            try
            {
                _ConfigVersion = ImportOptionsUpgradeHandler.ExtractVersion(_ConfigurationTree);
                ImportOptionsUpgradeHandler.CheckVersionCeiling(_ConfigVersion);
                // Set only when the version both parses and passes the ceiling check.
                _ValidVersion = true;
            }
            catch (ImportOptionsException versionException)
            {
                _VersionException = versionException;
                _ValidConfiguration = false;
            }

            try
            {
                _ImportFormat = ImportOptionsJsonConverter.ExtractImportFormat(_ConfigurationTree);
            }
            catch (ImportOptionsException formatException)
            {
                _FormatException = formatException;
                _ValidConfiguration = false;
            }

            try
            {
                _ImportOptions = ConfigurationStorage.CreateInstance<ImportOptionsBase>(_ConfigurationTree);
            }
            catch (Exception deserializationException)
            {
                _DeserializationException = deserializationException;
                _ValidConfiguration = false;
            }
        }

        #endregion

        #region public methods

        public bool IsValidConfiguration()
        {
            return _ValidConfiguration;
        }

        public bool HasValidVersion()
        {
            return _ValidVersion;
        }

        public IImportSettingsLocation GetSettingsLocation()
        {
            return _Location;
        }

        public Version? GetConfigurationVersion()
        {
            return _ConfigVersion;
        }

        public AbstractImportFormat? GetConfigurationFormat()
        {
            return _ImportFormat;
        }

        public ImportOptionsException? GetFormatException()
        {
            return _FormatException;
        }

        public Exception? GetVersionException()
        {
            return _VersionException;
        }

        public Exception? GetDeserializationException()
        {
            return _DeserializationException;
        }

        /// <summary>
        /// Priority follows the order of the checks: version, then format, then deserialization.
        /// </summary>
        public Exception? GetFirstException()
        {
            return _VersionException ?? _FormatException ?? _DeserializationException;
        }

        /// <summary>
        /// The null-forgiving operator relies on `_ValidConfiguration`: it is only true when
        /// `CreateInstance` returned without throwing.
        /// </summary>
        public string GetComment()
        {
            if (!_ValidConfiguration)
            {
                throw new InvalidOperationException("This operation requires a valid configuration.");
            }

            return _ImportOptions!.CommentFragment.Comment;
        }

        public ImportOptionsBase CopyImportOptions()
        {
            if (!_ValidConfiguration)
            {
                throw new InvalidOperationException("This operation requires a valid configuration.");
            }

            return _ImportOptions!.JSONClone();
        }

        public JToken CopyTree()
        {
            return _ConfigurationTree.DeepClone();
        }

        /// <summary>
        /// Returns the live merge options behind a read-only interface, not a copy. Use
        /// `CopyMergeOptions` to get an object you can change.
        /// </summary>
        public IReadOnlyMergeOptions GetMergeOptionsReadOnlyView()
        {
            if (!_ValidConfiguration)
            {
                throw new InvalidOperationException("This operation requires a valid configuration.");
            }

            return _ImportOptions!.MergeOptions;
        }

        public MergeOptions CopyMergeOptions()
        {
            if (!_ValidConfiguration)
            {
                throw new InvalidOperationException("This operation requires a valid configuration.");
            }

            return _ImportOptions!.MergeOptions.JSONClone();
        }

        /// <summary>
        /// Builds a new source from this tree with the given options overlaid on a clone of it. The
        /// result is validated again, so it can be invalid even when this source is valid.
        /// </summary>
        public ImportOptionsSource CopyAndOverlay(ImportOptionsBase importOptionsBase)
        {
            if (importOptionsBase == null) throw new ArgumentNullException(nameof(importOptionsBase));

            var thisTree = _ConfigurationTree.DeepClone();
            var thatTree = importOptionsBase.ToJSON();

            var overlayTree = JsonOverlayHelper.Overlay(thisTree, thatTree);

            return new ImportOptionsSource(_Location, overlayTree);
        }

        /// <summary>
        /// The constructor deep-clones the tree, so the new source shares no JSON with this one.
        /// </summary>
        public ImportOptionsSource CopyWithNewLocation(IImportSettingsLocation newLocation)
        {
            return new ImportOptionsSource(newLocation, _ConfigurationTree);
        }

        #endregion

        public override string ToString()
        {
            return _Location.GetLocationFileDescription();
        }
    }
}
