/*
 * Builds the settings groups for MDM imports from one MdmParserOptions object. The general group
 * has only an encoding editor, with no format-specific options. The path rule and mandatory field
 * editors take their suggestions from HolosAsciiImportParser rather than from an MDM parser. The
 * mapping editor gets an empty role array and an empty suggestion list. The constructor calls
 * CreateParserSettings after the base class, and it reads the field that SetParserOptions filled.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings
{
    public sealed class MdmViewModel : AbstractParserSettingsViewModel
    {
        /// <summary>
        /// Only SetParserOptions writes this field. CreateParserSettings needs it non-null when the
        /// constructor calls it.
        /// </summary>
        MdmParserOptions _MdmParserOptions;

        public MdmViewModel(ImportOptionsBase importOptions, Configuration configuration, CatalogCollection catalogCollection)
            : base(importOptions, configuration, catalogCollection)
        {
            CreateParserSettings();
        }

        public override void CreateParserSettings()
        {
            ParserSettingGroup generalSettingsGroup = CreateParserSettingGroup(ParserSettingsGroupNames.General);
            generalSettingsGroup.Add(OptionsViewModelFactory.CreateEncodingParserOptionsViewModel(_MdmParserOptions.EncodingFragment));
            CreateAndAddCommonParserSettingsViews();

            ParserSettingGroup attributeFallbackValuesGroup = CreateParserSettingGroup(ParserSettingsGroupNames.AttributeFallbackValues);
            attributeFallbackValuesGroup.Add(OptionsViewModelFactory.CreateAttributeFallbackValuesViewModel(ImportOptions.MergeOptions.AttributeFallbackValues, Configuration, CatalogCollection));

            ParserSettingGroup pathRulesGroup = CreateParserSettingGroup(ParserSettingsGroupNames.PathRules);
            // The suggestions come from HolosAsciiImportParser, and the mandatory field editor
            // below uses the same list.
            pathRulesGroup.Add(OptionsViewModelFactory.CreatePathRulesControlViewModel(_MdmParserOptions.PathRuleFragment, Parsers.Holos.HolosAsciiImportParser.SuggestedMappingValues));

            ParserSettingGroup mandatoryFieldsGroup = CreateParserSettingGroup(ParserSettingsGroupNames.MandatoryFields);
            mandatoryFieldsGroup.Add(OptionsViewModelFactory.CreateMandatoryFieldsViewModel(
                                         _MdmParserOptions.MandatoryFieldFragment,
                                         Parsers.Holos.HolosAsciiImportParser.SuggestedMappingValues
                                     ));

            ParserSettingGroup mappingGroup = CreateParserSettingGroup(ParserSettingsGroupNames.Mapping);
            // The roles and suggestions passed here are both empty collections. The mapping editor
            // therefore starts with zero entity roles and zero suggested values, while it still
            // edits MappingFragment.
            mappingGroup.Add(OptionsViewModelFactory.CreateMappingViewModel(
                                Configuration,
                                CatalogCollection,
                                _MdmParserOptions.MappingFragment,
                                new string[] { },
                                new List<string>()
                            ));

            // Called after the last group is created, so all five groups are sorted together.
            SortGroups();
        }

        protected override void SetParserOptions(ImportOptionsBase importOptions)
        {
            // A null result is stored as-is, and a foreign options type throws
            // InvalidCastException.
            _MdmParserOptions = (MdmParserOptions)importOptions.GetParserOptions();
        }
    }
}
