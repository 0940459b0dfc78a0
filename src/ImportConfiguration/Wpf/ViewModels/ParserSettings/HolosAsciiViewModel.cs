/*
 * Builds the settings screen for Holos ASCII import. During base construction, SetParserOptions
 * casts the import options to HolosAsciiParserOptions, and the constructor then runs
 * CreateParserSettings. The general group holds only encoding. After the common groups come
 * fallback values, path rules, mandatory fields and mapping, using the suggested values and entity
 * roles of HolosAsciiImportParser. The groups are then sorted.
 */
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings
{
    public sealed class HolosAsciiViewModel : AbstractParserSettingsViewModel
    {
        /// <summary>
        /// Assigned during base construction. CreateParserSettings reads its fragments and would
        /// fail if it were still null.
        /// </summary>
        HolosAsciiParserOptions _HolosAsciiParserOptions;

        public HolosAsciiViewModel(ImportOptionsBase importOptions, Configuration configuration, CatalogCollection catalogCollection) : base(importOptions, configuration, catalogCollection)
        {
            CreateParserSettings();
        }

        public override void CreateParserSettings()
        {
            // The general group has a single view model, for the encoding fragment.
            CreateParserSettingGroup(ParserSettingsGroupNames.General)
                .Add(OptionsViewModelFactory.CreateEncodingParserOptionsViewModel(_HolosAsciiParserOptions.EncodingFragment));

            CreateAndAddCommonParserSettingsViews();

            CreateParserSettingGroup(ParserSettingsGroupNames.AttributeFallbackValues)
                .Add(OptionsViewModelFactory.CreateAttributeFallbackValuesViewModel(ImportOptions.MergeOptions.AttributeFallbackValues, Configuration, CatalogCollection));

            CreateParserSettingGroup(ParserSettingsGroupNames.PathRules)
                .Add(OptionsViewModelFactory.CreatePathRulesControlViewModel(_HolosAsciiParserOptions.PathRuleFragment, HolosAsciiImportParser.SuggestedMappingValues));

            CreateParserSettingGroup(ParserSettingsGroupNames.MandatoryFields)
                .Add(OptionsViewModelFactory.CreateMandatoryFieldsViewModel(_HolosAsciiParserOptions.MandatoryFieldFragment, HolosAsciiImportParser.SuggestedMappingValues));

            CreateParserSettingGroup(ParserSettingsGroupNames.Mapping)
                .Add(OptionsViewModelFactory.CreateMappingViewModel(Configuration,
                    CatalogCollection,
                    _HolosAsciiParserOptions.MappingFragment,
                    HolosAsciiImportParser.SupportedEntityRoles,
                    HolosAsciiImportParser.SuggestedMappingValues));

            // The groups are added in a fixed sequence above, but this sort decides the order they
            // end in.
            SortGroups();
        }

        protected override void SetParserOptions(ImportOptionsBase importOptions)
        {
            // If GetParserOptions returns another parser options type, this direct cast throws
            // InvalidCastException.
            _HolosAsciiParserOptions = (HolosAsciiParserOptions) importOptions.GetParserOptions();
        }
    }
}
