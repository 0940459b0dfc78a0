/*
 * Turns one WeldetroTransferParserOptions object into grouped editor view models. The constructor
 * casts the parser options into the field itself before calling CreateParserSettings, so the field
 * is filled when that method runs. SetParserOptions writes the same cast value.
 * CreateParserSettings passes each fragment to OptionsViewModelFactory and adds the result to a
 * named group. Fallback values come from ImportOptions.MergeOptions instead of from the parser
 * options. SortGroups runs last, after all five groups exist.
 */
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings
{
    /// <summary>
    /// Settings screen for the Weldetro transfer format. It builds Weldetro and encoding options plus the
    /// path rule, mandatory field and mapping groups.
    /// </summary>
    public sealed class WeldetroTransferViewModel : AbstractParserSettingsViewModel
    {
        /// <summary>
        /// Written in the constructor and in SetParserOptions. Every fragment access in
        /// CreateParserSettings reads it.
        /// </summary>
        WeldetroTransferParserOptions _WeldetroTransferParserOptions;

        public WeldetroTransferViewModel(ImportOptionsBase importOptions, Configuration configuration, CatalogCollection catalogCollection)
            : base(importOptions, configuration, catalogCollection)
        {
            // Assigning here guarantees the field is set before CreateParserSettings dereferences
            // it, whether or not SetParserOptions has already run.
            _WeldetroTransferParserOptions = (WeldetroTransferParserOptions)importOptions.GetParserOptions();

            CreateParserSettings();
        }

        public override void CreateParserSettings()
        {
            ParserSettingGroup generalSettingsGroup = CreateParserSettingGroup(ParserSettingsGroupNames.General);
            // The Weldetro options come first in the general group, followed by encoding, and both
            // are added before the common views.
            generalSettingsGroup.Add(OptionsViewModelFactory.CreateWeldetroParserOptionsViewModel(_WeldetroTransferParserOptions.WeldetroFragment));
            generalSettingsGroup.Add(OptionsViewModelFactory.CreateEncodingParserOptionsViewModel(_WeldetroTransferParserOptions.EncodingFragment));
            CreateAndAddCommonParserSettingsViews();

            ParserSettingGroup attributeFallbackValuesGroup = CreateParserSettingGroup(ParserSettingsGroupNames.AttributeFallbackValues);
            attributeFallbackValuesGroup.Add(OptionsViewModelFactory.CreateAttributeFallbackValuesViewModel(ImportOptions.MergeOptions.AttributeFallbackValues, Configuration, CatalogCollection));

            ParserSettingGroup pathRulesGroup = CreateParserSettingGroup(ParserSettingsGroupNames.PathRules);
            // The suggested values from WeldetroTransferTreeImportParser are shared by the path rule,
            // mandatory field and mapping editors.
            pathRulesGroup.Add(OptionsViewModelFactory.CreatePathRulesControlViewModel(_WeldetroTransferParserOptions.PathRuleFragment, Parsers.WeldetroTransfer.WeldetroTransferTreeImportParser.SuggestedMappingValues));

            ParserSettingGroup mandatoryFieldsGroup = CreateParserSettingGroup(ParserSettingsGroupNames.MandatoryFields);
            mandatoryFieldsGroup.Add(OptionsViewModelFactory.CreateMandatoryFieldsViewModel(
                                         _WeldetroTransferParserOptions.MandatoryFieldFragment,
                                         Parsers.WeldetroTransfer.WeldetroTransferTreeImportParser.SuggestedMappingValues
                                     ));

            ParserSettingGroup mappingGroup = CreateParserSettingGroup(ParserSettingsGroupNames.Mapping);
            // Only the mapping editor also gets the supported entity roles, the configuration and
            // the catalog collection.
            mappingGroup.Add(OptionsViewModelFactory.CreateMappingViewModel(
                                Configuration,
                                CatalogCollection,
                                _WeldetroTransferParserOptions.MappingFragment,
                                Parsers.WeldetroTransfer.WeldetroTransferTreeImportParser.SupportedEntityRoles,
                                Parsers.WeldetroTransfer.WeldetroTransferTreeImportParser.SuggestedMappingValues
                            ));

            // Called once after every group is built, so the sort covers all of them.
            SortGroups();
        }

        protected override void SetParserOptions(ImportOptionsBase importOptions)
        {
            // The cast throws InvalidCastException if the parser options are not
            // WeldetroTransferParserOptions. A null result stays null.
            _WeldetroTransferParserOptions = (WeldetroTransferParserOptions)importOptions.GetParserOptions();
        }
    }
}
