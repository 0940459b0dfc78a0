/*
 * Builds the settings screen for DMO import. During base construction, SetParserOptions casts the
 * import options to DmoParserOptions, and the constructor then runs CreateParserSettings. The
 * general group holds three view models in this order: DMO options, custom extension mapping and
 * encoding. After the common groups it adds fallback values, path rules, mandatory fields and
 * mapping. These use the suggested values and entity roles of DmoTreeImportParser, and the list is
 * sorted at the end.
 */
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings
{
    public sealed class DmoViewModel : AbstractParserSettingsViewModel
    {
        /// <summary>
        /// Assigned by SetParserOptions while the base constructor runs. CreateParserSettings must
        /// not run before that assignment.
        /// </summary>
        DmoParserOptions _DmoParserOptions;

        public DmoViewModel(ImportOptionsBase importOptions, Configuration configuration, CatalogCollection catalogCollection) : base(importOptions, configuration, catalogCollection)
        {
            CreateParserSettings();
        }

        public override void CreateParserSettings()
        {
            var generalGroup = CreateParserSettingGroup(ParserSettingsGroupNames.General);

            // The factory takes no fragment here. The DMO fragment is set on the next line, before
            // the view model is added to the group.
            var customExtensionParserOptionsViewModel = OptionsViewModelFactory.CreateCustomExtensionMappingViewModel();

            // Reads the same DmoFragment property that the DMO options view model below receives.
            customExtensionParserOptionsViewModel.DmoFragment = _DmoParserOptions.DmoFragment;

            // Within the general group, the DMO options are added first, the custom extension
            // mapping second and the encoding third.
            generalGroup.Add(OptionsViewModelFactory.CreateDmoParserOptionsViewModel(_DmoParserOptions.DmoFragment));
            generalGroup.Add(customExtensionParserOptionsViewModel);

            generalGroup.Add(OptionsViewModelFactory.CreateEncodingParserOptionsViewModel(_DmoParserOptions.EncodingFragment));

            CreateAndAddCommonParserSettingsViews();

            CreateParserSettingGroup(ParserSettingsGroupNames.AttributeFallbackValues)
                .Add(OptionsViewModelFactory.CreateAttributeFallbackValuesViewModel(ImportOptions.MergeOptions.AttributeFallbackValues, Configuration, CatalogCollection));

            CreateParserSettingGroup(ParserSettingsGroupNames.PathRules)
                .Add(OptionsViewModelFactory.CreatePathRulesControlViewModel(_DmoParserOptions.PathRuleFragment, DmoTreeImportParser.SuggestedMappingValues));

            CreateParserSettingGroup(ParserSettingsGroupNames.MandatoryFields)
                .Add(OptionsViewModelFactory.CreateMandatoryFieldsViewModel(_DmoParserOptions.MandatoryFieldFragment, DmoTreeImportParser.SuggestedMappingValues));

            CreateParserSettingGroup(ParserSettingsGroupNames.Mapping)
                .Add(OptionsViewModelFactory.CreateMappingViewModel(Configuration,
                    CatalogCollection,
                    _DmoParserOptions.MappingFragment,
                    DmoTreeImportParser.SupportedEntityRoles,
                    DmoTreeImportParser.SuggestedMappingValues));

            // The final order comes from this sort, not from the order of creation above.
            SortGroups();
        }

        protected override void SetParserOptions(ImportOptionsBase importOptions)
        {
            // A direct cast: options of another parser type throw InvalidCastException while the
            // base class is being constructed.
            _DmoParserOptions = (DmoParserOptions) importOptions.GetParserOptions();
        }
    }
}
