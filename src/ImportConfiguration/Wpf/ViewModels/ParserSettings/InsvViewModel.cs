/*
 * Builds the settings groups for INS imports from one InsParserOptions object. The constructor
 * lets the base class run and then calls CreateParserSettings, which reads the field that
 * SetParserOptions filled. Each editor is created by OptionsViewModelFactory from one fragment of
 * those options and added to a named group. Attribute fallback values are taken from the shared
 * merge options. InsTreeImportParser supplies the suggestion list that the path rule, mandatory
 * field and mapping editors share. SortGroups is called once at the end.
 */
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings
{
    public sealed class InsvViewModel : AbstractParserSettingsViewModel
    {
        /// <summary>
        /// SetParserOptions is the only writer. CreateParserSettings dereferences the field from
        /// the constructor, so it must be non-null by then.
        /// </summary>
        InsParserOptions _InsParserOptions;

        public InsvViewModel(ImportOptionsBase importOptions, Configuration configuration, CatalogCollection catalogCollection)
            : base(importOptions, configuration, catalogCollection)
        {
            CreateParserSettings();
        }

        public override void CreateParserSettings()
        {
            ParserSettingGroup generalSettingsGroup = CreateParserSettingGroup(ParserSettingsGroupNames.General);
            // The INS-specific options come first in the general group, followed by encoding, and
            // both are added before the common views.
            generalSettingsGroup.Add(OptionsViewModelFactory.CreateInsParserOptionsViewModel(_InsParserOptions.InsFragment));
            generalSettingsGroup.Add(OptionsViewModelFactory.CreateEncodingParserOptionsViewModel(_InsParserOptions.EncodingFragment));
            CreateAndAddCommonParserSettingsViews();

            ParserSettingGroup attributeFallbackValuesGroup = CreateParserSettingGroup(ParserSettingsGroupNames.AttributeFallbackValues);
            attributeFallbackValuesGroup.Add(OptionsViewModelFactory.CreateAttributeFallbackValuesViewModel(ImportOptions.MergeOptions.AttributeFallbackValues, Configuration, CatalogCollection));

            ParserSettingGroup pathRulesGroup = CreateParserSettingGroup(ParserSettingsGroupNames.PathRules);
            // InsTreeImportParser.SuggestedMappingValues is reused by the mandatory field and
            // mapping editors below, so suggestions stay identical across the three.
            pathRulesGroup.Add(OptionsViewModelFactory.CreatePathRulesControlViewModel(_InsParserOptions.PathRuleFragment, Parsers.Ins.InsTreeImportParser.SuggestedMappingValues));

            ParserSettingGroup mandatoryFieldsGroup = CreateParserSettingGroup(ParserSettingsGroupNames.MandatoryFields);
            mandatoryFieldsGroup.Add(OptionsViewModelFactory.CreateMandatoryFieldsViewModel(
                                         _InsParserOptions.MandatoryFieldFragment,
                                         Parsers.Ins.InsTreeImportParser.SuggestedMappingValues
                                     ));

            ParserSettingGroup mappingGroup = CreateParserSettingGroup(ParserSettingsGroupNames.Mapping);
            mappingGroup.Add(OptionsViewModelFactory.CreateMappingViewModel(
                                Configuration,
                                CatalogCollection,
                                _InsParserOptions.MappingFragment,
                                Parsers.Ins.InsTreeImportParser.SupportedEntityRoles,
                                Parsers.Ins.InsTreeImportParser.SuggestedMappingValues
                            ));

            // Called after every group exists, so the sort covers all of them.
            SortGroups();
        }

        protected override void SetParserOptions(ImportOptionsBase importOptions)
        {
            // A parser options object of another type throws InvalidCastException here, and null
            // is stored as null.
            _InsParserOptions = (InsParserOptions)importOptions.GetParserOptions();
        }
    }
}
