/*
 * Builds the settings screen for CSV import. During base construction, SetParserOptions casts the
 * import options to CsvParserOptions. The constructor then calls CreateParserSettings. That method
 * adds a general group, the common groups, and groups for fallback values, path rules, mandatory
 * fields and mapping. The last three use the suggested mapping values of CsvImportParser, and
 * mapping also uses its entity roles. The groups are then sorted.
 */
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings
{
    public sealed class CsvViewModel : AbstractParserSettingsViewModel
    {
        /// <summary>
        /// Assigned by SetParserOptions inside the base constructor, before CreateParserSettings
        /// reads it. It is null before that point.
        /// </summary>
        CsvParserOptions _CsvParserOptions;

        public CsvViewModel(ImportOptionsBase importOptions, Configuration configuration, CatalogCollection catalogCollection) : base(importOptions, configuration, catalogCollection)
        {
            CreateParserSettings();
        }

        public override void CreateParserSettings()
        {
            // A single view model edits three fragments together: the custom CSV, encoding and
            // general CSV fragments.
            CreateParserSettingGroup(ParserSettingsGroupNames.General)
                .Add(OptionsViewModelFactory.CreateCsvParserOptionsViewModel(_CsvParserOptions.CustomCsvFragment, _CsvParserOptions.EncodingFragment, _CsvParserOptions.GeneralCsvFragment));

            CreateAndAddCommonParserSettingsViews();

            CreateParserSettingGroup(ParserSettingsGroupNames.AttributeFallbackValues)
                .Add(OptionsViewModelFactory.CreateAttributeFallbackValuesViewModel(ImportOptions.MergeOptions.AttributeFallbackValues, Configuration, CatalogCollection));

            CreateParserSettingGroup(ParserSettingsGroupNames.PathRules)
                .Add(OptionsViewModelFactory.CreatePathRulesControlViewModel(_CsvParserOptions.PathRuleFragment, CsvImportParser.SuggestedMappingValues));

            CreateParserSettingGroup(ParserSettingsGroupNames.MandatoryFields)
                .Add(OptionsViewModelFactory.CreateMandatoryFieldsViewModel(_CsvParserOptions.MandatoryFieldFragment, CsvImportParser.SuggestedMappingValues));

            CreateParserSettingGroup(ParserSettingsGroupNames.Mapping)
                .Add(OptionsViewModelFactory.CreateMappingViewModel(Configuration,
                    CatalogCollection,
                    _CsvParserOptions.MappingFragment,
                    CsvImportParser.SupportedEntityRoles,
                    CsvImportParser.SuggestedMappingValues));

            // The groups were added in the fixed order above, and this sort decides the order they
            // keep.
            SortGroups();
        }

        protected override void SetParserOptions(ImportOptionsBase importOptions)
        {
            // This is a direct cast, so options of another parser type throw InvalidCastException
            // while the base constructor is still running.
            _CsvParserOptions = (CsvParserOptions) importOptions.GetParserOptions();
        }
    }
}
