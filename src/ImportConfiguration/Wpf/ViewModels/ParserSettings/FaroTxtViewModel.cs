/*
 * Builds the settings screen for FaroTxt import. During base construction, SetParserOptions casts
 * the import options to FaroTxtParserOptions, and the constructor then calls CreateParserSettings.
 * Its general group holds, in this order, the FaroTxt options, the encoding options and the custom
 * extension mapping. Next come the common groups and groups for fallback values, path rules,
 * mandatory fields and mapping, fed from FaroTxtParser, and then the list is sorted.
 */
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.FaroTxt;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings
{
    public sealed class FaroTxtViewModel : AbstractParserSettingsViewModel
    {
        /// <summary>
        /// Set by SetParserOptions inside the base constructor. CreateParserSettings depends on it
        /// being assigned first.
        /// </summary>
        FaroTxtParserOptions _FaroTxtParserOptions;

        public FaroTxtViewModel(ImportOptionsBase importOptions, Configuration configuration, CatalogCollection catalogCollection) : base(importOptions, configuration, catalogCollection)
        {
            CreateParserSettings();
        }

        public override void CreateParserSettings()
        {
            var generalGroup = CreateParserSettingGroup(ParserSettingsGroupNames.General);
            // This view model is created and given its fragment before the other general view
            // models, but it is added to the group last.
            var customExtensionParserOptionsViewModel = OptionsViewModelFactory.CreateCustomExtensionMappingViewModel();

            // Reads the same FaroTxtFragment property that the FaroTxt options view model receives
            // on the next statement.
            customExtensionParserOptionsViewModel.FaroTxtFragment = _FaroTxtParserOptions.FaroTxtFragment;

            generalGroup.Add(OptionsViewModelFactory.CreateFaroTxtParserOptionsViewModel(_FaroTxtParserOptions.FaroTxtFragment));

            generalGroup.Add(OptionsViewModelFactory.CreateEncodingParserOptionsViewModel(_FaroTxtParserOptions.EncodingFragment));

            generalGroup.Add(customExtensionParserOptionsViewModel);

            CreateAndAddCommonParserSettingsViews();

            CreateParserSettingGroup(ParserSettingsGroupNames.AttributeFallbackValues)
                .Add(OptionsViewModelFactory.CreateAttributeFallbackValuesViewModel(ImportOptions.MergeOptions.AttributeFallbackValues, Configuration, CatalogCollection));

            CreateParserSettingGroup(ParserSettingsGroupNames.PathRules)
                .Add(OptionsViewModelFactory.CreatePathRulesControlViewModel(_FaroTxtParserOptions.PathRuleFragment, FaroTxtParser.SuggestedMappingValues));

            CreateParserSettingGroup(ParserSettingsGroupNames.MandatoryFields)
                .Add(OptionsViewModelFactory.CreateMandatoryFieldsViewModel(_FaroTxtParserOptions.MandatoryFieldFragment, FaroTxtParser.SuggestedMappingValues));

            CreateParserSettingGroup(ParserSettingsGroupNames.Mapping)
                .Add(OptionsViewModelFactory.CreateMappingViewModel(Configuration,
                    CatalogCollection,
                    _FaroTxtParserOptions.MappingFragment,
                    FaroTxtParser.SupportedEntityRoles,
                    FaroTxtParser.SuggestedMappingValues));

            // The sort sets the final order of the groups, so the order of the calls above does
            // not decide it.
            SortGroups();
        }

        protected override void SetParserOptions(ImportOptionsBase importOptions)
        {
            // A direct cast: options of another parser type throw InvalidCastException before the
            // derived constructor body runs.
            _FaroTxtParserOptions = (FaroTxtParserOptions) importOptions.GetParserOptions();
        }
    }
}
