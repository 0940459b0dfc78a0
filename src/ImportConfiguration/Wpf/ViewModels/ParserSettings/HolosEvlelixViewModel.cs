/*
 * Turns one HolosEvlelixParserOptions object into grouped editor view models. SetParserOptions
 * casts the import options' parser options into the field, and CreateParserSettings, which the
 * constructor calls, passes each fragment of that object to OptionsViewModelFactory and puts the
 * result into a named group. Fallback values come from ImportOptions.MergeOptions rather than from
 * the parser options. The path rule, mandatory field and mapping editors all take suggestions from
 * the same static HolosEvlelixParser lists. SortGroups runs once, after every group exists.
 */
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings
{
    /// <summary>
    /// Settings screen for the HolosEvlelix format. It builds general, fallback, path rule,
    /// mandatory field and mapping groups over the parts of HolosEvlelixParserOptions.
    /// </summary>
    public sealed class HolosEvlelixViewModel : AbstractParserSettingsViewModel
    {
        /// <summary>
        /// Only SetParserOptions assigns this field, yet CreateParserSettings reads it from the
        /// constructor. It must already hold the options at that point, or the first fragment
        /// access throws NullReferenceException.
        /// </summary>
        HolosEvlelixParserOptions _HolosEvlelixParserOptions;

        public HolosEvlelixViewModel(ImportOptionsBase importOptions, Configuration configuration, CatalogCollection catalogCollection)
            : base(importOptions, configuration, catalogCollection)
        {
            CreateParserSettings();
        }

        public override void CreateParserSettings()
        {
            ParserSettingGroup generalSettingsGroup = CreateParserSettingGroup(ParserSettingsGroupNames.General);
            generalSettingsGroup.Add(OptionsViewModelFactory.CreateHolosEvlelixParserOptionsViewModel(_HolosEvlelixParserOptions.HolosEvlelixFragment));
            // The format fragment and the encoding fragment are both added to the general group
            // before CreateAndAddCommonParserSettingsViews runs.
            generalSettingsGroup.Add(OptionsViewModelFactory.CreateEncodingParserOptionsViewModel(_HolosEvlelixParserOptions.EncodingFragment));
            CreateAndAddCommonParserSettingsViews();

            ParserSettingGroup attributeFallbackValuesGroup = CreateParserSettingGroup(ParserSettingsGroupNames.AttributeFallbackValues);
            attributeFallbackValuesGroup.Add(OptionsViewModelFactory.CreateAttributeFallbackValuesViewModel(ImportOptions.MergeOptions.AttributeFallbackValues, Configuration, CatalogCollection));

            ParserSettingGroup pathRulesGroup = CreateParserSettingGroup(ParserSettingsGroupNames.PathRules);
            pathRulesGroup.Add(OptionsViewModelFactory.CreatePathRulesControlViewModel(_HolosEvlelixParserOptions.PathRuleFragment, Parsers.HolosEvlelix.HolosEvlelixParser.SuggestedMappingValues));

            ParserSettingGroup mandatoryFieldsGroup = CreateParserSettingGroup(ParserSettingsGroupNames.MandatoryFields);
            mandatoryFieldsGroup.Add(OptionsViewModelFactory.CreateMandatoryFieldsViewModel(
                                         _HolosEvlelixParserOptions.MandatoryFieldFragment,
                                         Parsers.HolosEvlelix.HolosEvlelixParser.SuggestedMappingValues
                                     ));

            ParserSettingGroup mappingGroup = CreateParserSettingGroup(ParserSettingsGroupNames.Mapping);
            // Only the mapping editor also receives the parser's supported entity roles, the
            // configuration and the catalog collection, in addition to the shared suggestions.
            mappingGroup.Add(OptionsViewModelFactory.CreateMappingViewModel(
                                Configuration,
                                CatalogCollection,
                                _HolosEvlelixParserOptions.MappingFragment,
                                Parsers.HolosEvlelix.HolosEvlelixParser.SupportedEntityRoles,
                                Parsers.HolosEvlelix.HolosEvlelixParser.SuggestedMappingValues
                            ));

            // This is called after the last group is created, so every group built above is
            // included in the sort.
            SortGroups();
        }

        protected override void SetParserOptions(ImportOptionsBase importOptions)
        {
            // Throws InvalidCastException when the import options carry another parser options
            // type. A null result is stored as null, and CreateParserSettings then fails on its
            // first fragment access.
            _HolosEvlelixParserOptions = (HolosEvlelixParserOptions)importOptions.GetParserOptions();
        }
    }
}
