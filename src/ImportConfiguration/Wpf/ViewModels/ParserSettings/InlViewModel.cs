/*
 * Builds the settings groups for INL imports from one InlParserOptions object. The constructor
 * lets the base class run and then calls CreateParserSettings, which reads the field that
 * SetParserOptions filled. Each editor is created by OptionsViewModelFactory from one fragment of
 * those options and added to a named group. Attribute fallback values are taken from the shared
 * merge options instead. InlTreeImportParser supplies the suggestion list for the path rule,
 * mandatory field and mapping editors. SortGroups closes the build.
 */
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings
{
    public sealed class InlViewModel : AbstractParserSettingsViewModel
    {
        /// <summary>
        /// Written only by SetParserOptions. Every fragment access in CreateParserSettings depends
        /// on it being set before the constructor body runs.
        /// </summary>
        InlParserOptions _InlParserOptions;

        public InlViewModel(ImportOptionsBase importOptions, Configuration configuration, CatalogCollection catalogCollection)
            : base(importOptions, configuration, catalogCollection)
        {
            CreateParserSettings();
        }

        public override void CreateParserSettings()
        {
            ParserSettingGroup generalSettingsGroup = CreateParserSettingGroup(ParserSettingsGroupNames.General);
            // The INL-specific options come first in the general group, followed by encoding, and
            // both precede the common views.
            generalSettingsGroup.Add(OptionsViewModelFactory.CreateInlParserOptionsViewModel(_InlParserOptions.InlFragment));
            generalSettingsGroup.Add(OptionsViewModelFactory.CreateEncodingParserOptionsViewModel(_InlParserOptions.EncodingFragment));
            CreateAndAddCommonParserSettingsViews();

            ParserSettingGroup attributeFallbackValuesGroup = CreateParserSettingGroup(ParserSettingsGroupNames.AttributeFallbackValues);
            attributeFallbackValuesGroup.Add(OptionsViewModelFactory.CreateAttributeFallbackValuesViewModel(ImportOptions.MergeOptions.AttributeFallbackValues, Configuration, CatalogCollection));

            ParserSettingGroup pathRulesGroup = CreateParserSettingGroup(ParserSettingsGroupNames.PathRules);
            // InlTreeImportParser.SuggestedMappingValues feeds this editor and the two below it,
            // so that one list drives suggestions in all three.
            pathRulesGroup.Add(OptionsViewModelFactory.CreatePathRulesControlViewModel(_InlParserOptions.PathRuleFragment, Parsers.Inl.InlTreeImportParser.SuggestedMappingValues));

            ParserSettingGroup mandatoryFieldsGroup = CreateParserSettingGroup(ParserSettingsGroupNames.MandatoryFields);
            mandatoryFieldsGroup.Add(OptionsViewModelFactory.CreateMandatoryFieldsViewModel(
                                         _InlParserOptions.MandatoryFieldFragment,
                                         Parsers.Inl.InlTreeImportParser.SuggestedMappingValues
                                     ));

            ParserSettingGroup mappingGroup = CreateParserSettingGroup(ParserSettingsGroupNames.Mapping);
            mappingGroup.Add(OptionsViewModelFactory.CreateMappingViewModel(
                                Configuration,
                                CatalogCollection,
                                _InlParserOptions.MappingFragment,
                                Parsers.Inl.InlTreeImportParser.SupportedEntityRoles,
                                Parsers.Inl.InlTreeImportParser.SuggestedMappingValues
                            ));

            // Runs last so the sort sees all five groups built above.
            SortGroups();
        }

        protected override void SetParserOptions(ImportOptionsBase importOptions)
        {
            // The cast fails with InvalidCastException if the options belong to another parser,
            // and passes null through unchanged.
            _InlParserOptions = (InlParserOptions)importOptions.GetParserOptions();
        }
    }
}
