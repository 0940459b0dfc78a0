/*
 * Builds the settings groups for Metrolog imports from one MetrologParserOptions object. The
 * general group holds three editors: Metrolog options, a custom extension mapping editor wired to
 * the direction mapping fragment, and encoding. The other groups follow the shared layout: common
 * views, fallback values from the merge options, and then path rule, mandatory field and mapping
 * editors. These three share MetrologParser's suggestion list. The constructor calls
 * CreateParserSettings after the base class, and it reads the field that SetParserOptions filled.
 */
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings
{
    public sealed class MetrologViewModel : AbstractParserSettingsViewModel
    {
        /// <summary>
        /// The only writer is SetParserOptions. CreateParserSettings reads it from the constructor
        /// and so depends on it already being set.
        /// </summary>
        MetrologParserOptions _MetrologParserOptions;

        public MetrologViewModel(ImportOptionsBase importOptions, Configuration configuration, CatalogCollection catalogCollection)
            : base(importOptions, configuration, catalogCollection)
        {
            CreateParserSettings();
        }

        public override void CreateParserSettings()
        {
            ParserSettingGroup generalSettingsGroup = CreateParserSettingGroup(ParserSettingsGroupNames.General);
            CustomExtensionMappingViewModel customExtensionMappingViewModel = OptionsViewModelFactory.CreateCustomExtensionMappingViewModel();
            customExtensionMappingViewModel.DirectionMappingFragment = _MetrologParserOptions.DirectionMappingFragment;
            // The general group receives three editors in this order: Metrolog options, custom
            // extension mapping, then encoding.
            generalSettingsGroup.Add(OptionsViewModelFactory.CreateMetrologParserOptionsViewModel(_MetrologParserOptions.MetrologFragment));
            generalSettingsGroup.Add(customExtensionMappingViewModel);
            generalSettingsGroup.Add(OptionsViewModelFactory.CreateEncodingParserOptionsViewModel(_MetrologParserOptions.EncodingFragment));
            CreateAndAddCommonParserSettingsViews();

            ParserSettingGroup attributeFallbackValuesGroup = CreateParserSettingGroup(ParserSettingsGroupNames.AttributeFallbackValues);
            attributeFallbackValuesGroup.Add(OptionsViewModelFactory.CreateAttributeFallbackValuesViewModel(ImportOptions.MergeOptions.AttributeFallbackValues, Configuration, CatalogCollection));

            ParserSettingGroup pathRuleGroup = CreateParserSettingGroup(ParserSettingsGroupNames.PathRules);
            // MetrologParser.SuggestedMappingValues is reused by the mandatory field and mapping
            // editors below.
            pathRuleGroup.Add(OptionsViewModelFactory.CreatePathRulesControlViewModel(_MetrologParserOptions.PathRuleFragment, Parsers.Metrolog.MetrologParser.SuggestedMappingValues));

            ParserSettingGroup mandatoryFieldsGroup = CreateParserSettingGroup(ParserSettingsGroupNames.MandatoryFields);
            mandatoryFieldsGroup.Add(OptionsViewModelFactory.CreateMandatoryFieldsViewModel(
                                         _MetrologParserOptions.MandatoryFieldFragment,
                                         Parsers.Metrolog.MetrologParser.SuggestedMappingValues
                                     ));

            ParserSettingGroup mappingGroup = CreateParserSettingGroup(ParserSettingsGroupNames.Mapping);
            mappingGroup.Add(OptionsViewModelFactory.CreateMappingViewModel(
                                Configuration,
                                CatalogCollection,
                                _MetrologParserOptions.MappingFragment,
                                Parsers.Metrolog.MetrologParser.SupportedEntityRoles,
                                Parsers.Metrolog.MetrologParser.SuggestedMappingValues
                            ));

            // Called once every group is built, so the sort covers all of them.
            SortGroups();
        }

        protected override void SetParserOptions(ImportOptionsBase importOptions)
        {
            // Throws InvalidCastException if the options are of another parser type, and keeps
            // null as null.
            _MetrologParserOptions = (MetrologParserOptions)importOptions.GetParserOptions();
        }
    }
}
