/*
 * Builds the parser settings groups for the Qdb image import. SetParserOptions stores the typed
 * parser options taken from the import options. CreateParserSettings fills a General group from
 * them, adds the common groups and an attribute fallback group, then sorts the groups.
 */
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings
{
    /// <summary>
    /// Parser settings view model for the Qdb image import.
    /// </summary>	
    public sealed class QdbImageViewModel : AbstractParserSettingsViewModel
    {
        private QdbImageParserOptions _QdbImageParserOptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="QdbImageViewModel"/> class.
        /// </summary>
        /// <param name="importOptions">The <see cref="ImportOptionsBase"/>.</param>
        /// <param name="configuration">The <see cref="Configuration"/>.</param>
        /// <param name="catalogCollection">The <see cref="CatalogCollection"/>.</param>
        public QdbImageViewModel(ImportOptionsBase importOptions, Configuration configuration, CatalogCollection catalogCollection)
            : base(importOptions, configuration, catalogCollection)
        {
            // Runs right after the base constructor and reads _QdbImageParserOptions, so
            // SetParserOptions must already have stored the options or the fragment lookup fails
            // on null.
            CreateParserSettings();
        }

        /// <inheritdoc cref="AbstractParserSettingsViewModel.CreateParserSettings" />
        public override void CreateParserSettings()
        {
            CreateParserSettingGroup(ParserSettingsGroupNames.General).Add(OptionsViewModelFactory.CreateQdbImageParserOptionsViewModel(_QdbImageParserOptions.QdbImageFragment));
            CreateAndAddCommonParserSettingsViews();
            CreateParserSettingGroup(ParserSettingsGroupNames.AttributeFallbackValues).Add(OptionsViewModelFactory.CreateAttributeFallbackValuesViewModel(base.ImportOptions.MergeOptions.AttributeFallbackValues, base.Configuration, base.CatalogCollection));

            // Sorting runs once, after every group has been created and filled.
            SortGroups();
        }

        /// <inheritdoc />
        protected override void SetParserOptions(ImportOptionsBase importOptions)
        {
            // The cast throws InvalidCastException for parser options of another type; null passes
            // the cast and only fails later in CreateParserSettings.
            _QdbImageParserOptions = (QdbImageParserOptions)importOptions.GetParserOptions();
        }
    }
}
