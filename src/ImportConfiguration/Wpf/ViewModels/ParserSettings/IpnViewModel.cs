/*
 * Builds the settings groups for IPN imports from one IpnParserOptions object. The general group
 * holds a custom extension mapping editor instead of a format-options editor produced by the
 * factory. That editor is created empty and then wired to the IPN fragment. The remaining groups
 * follow the shared pattern: encoding, common views, fallback values from the merge options, and
 * then path rule, mandatory field and mapping editors. These three draw suggestions from
 * IpnTreeImportParser. The constructor runs CreateParserSettings after the base class, and it
 * reads the field that SetParserOptions filled.
 */
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings
{
    public sealed class IpnViewModel : AbstractParserSettingsViewModel
    {
        /// <summary>
        /// Assigned only in SetParserOptions and read throughout CreateParserSettings, so it must
        /// be set before the constructor body runs.
        /// </summary>
        IpnParserOptions _IpnParserOptions;

        public IpnViewModel(ImportOptionsBase importOptions, Configuration configuration, CatalogCollection catalogCollection)
            : base(importOptions, configuration, catalogCollection)
        {
            CreateParserSettings();
        }

        public override void CreateParserSettings()
        {
            ParserSettingGroup generalSettingsGroup = CreateParserSettingGroup(ParserSettingsGroupNames.General);
            // The factory takes no fragment here, so the IPN fragment is set on the property in
            // the next line, before the view model reaches the group.
            CustomExtensionMappingViewModel customExtensionMappingViewModel = OptionsViewModelFactory.CreateCustomExtensionMappingViewModel();
            customExtensionMappingViewModel.IpnFragment = _IpnParserOptions.IpnFragment;
            generalSettingsGroup.Add(customExtensionMappingViewModel);
            // Encoding follows the custom extension mapping editor in the general group.
            generalSettingsGroup.Add(OptionsViewModelFactory.CreateEncodingParserOptionsViewModel(_IpnParserOptions.EncodingFragment));
            CreateAndAddCommonParserSettingsViews();

            ParserSettingGroup attributeFallbackValuesGroup = CreateParserSettingGroup(ParserSettingsGroupNames.AttributeFallbackValues);
            attributeFallbackValuesGroup.Add(OptionsViewModelFactory.CreateAttributeFallbackValuesViewModel(ImportOptions.MergeOptions.AttributeFallbackValues, Configuration, CatalogCollection));

            ParserSettingGroup pathRulesGroup = CreateParserSettingGroup(ParserSettingsGroupNames.PathRules);
            // IpnTreeImportParser.SuggestedMappingValues is shared with the mandatory field and
            // mapping editors below.
            pathRulesGroup.Add(OptionsViewModelFactory.CreatePathRulesControlViewModel(_IpnParserOptions.PathRuleFragment, Parsers.Ipn.IpnTreeImportParser.SuggestedMappingValues));

            ParserSettingGroup mandatoryFieldsGroup = CreateParserSettingGroup(ParserSettingsGroupNames.MandatoryFields);
            mandatoryFieldsGroup.Add(OptionsViewModelFactory.CreateMandatoryFieldsViewModel(
                                         _IpnParserOptions.MandatoryFieldFragment,
                                         Parsers.Ipn.IpnTreeImportParser.SuggestedMappingValues
                                     ));

            ParserSettingGroup mappingGroup = CreateParserSettingGroup(ParserSettingsGroupNames.Mapping);
            mappingGroup.Add(OptionsViewModelFactory.CreateMappingViewModel(
                                Configuration,
                                CatalogCollection,
                                _IpnParserOptions.MappingFragment,
                                Parsers.Ipn.IpnTreeImportParser.SupportedEntityRoles,
                                Parsers.Ipn.IpnTreeImportParser.SuggestedMappingValues
                            ));

            // Runs once all groups exist, so each of them takes part in the sort.
            SortGroups();
        }

        protected override void SetParserOptions(ImportOptionsBase importOptions)
        {
            // Throws InvalidCastException for a mismatched options type. A null result surfaces
            // later, on the first fragment access.
            _IpnParserOptions = (IpnParserOptions)importOptions.GetParserOptions();
        }
    }
}
