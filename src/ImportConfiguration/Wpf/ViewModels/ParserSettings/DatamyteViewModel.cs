/*
 * Builds the settings screen for Datamyte import. During base construction, SetParserOptions casts
 * the import options to DatamyteParserOptions. The constructor then calls CreateParserSettings.
 * Its general group holds only the encoding view model. After the common groups it adds fallback
 * values, path rules, mandatory fields and mapping, taking suggested values and entity roles from
 * DatamyteParser, and then sorts the list.
 */
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Datamyte;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings
{
    public sealed class DatamyteViewModel : AbstractParserSettingsViewModel
    {
        /// <summary>
        /// Set from the base constructor through SetParserOptions. CreateParserSettings reads it,
        /// so CreateParserSettings must not run before that call.
        /// </summary>
        DatamyteParserOptions _DatamyteParserOptions;

        public DatamyteViewModel(ImportOptionsBase importOptions, Configuration configuration, CatalogCollection catalogCollection) : base(importOptions, configuration, catalogCollection)
        {
            CreateParserSettings();
        }

        public override void CreateParserSettings()
        {
            var generalGroup = CreateParserSettingGroup(ParserSettingsGroupNames.General);
            generalGroup.Add(OptionsViewModelFactory.CreateEncodingParserOptionsViewModel(_DatamyteParserOptions.EncodingFragment));


            CreateAndAddCommonParserSettingsViews();

            // The fallback values come from the base class MergeOptions, not from the Datamyte
            // options.
            CreateParserSettingGroup(ParserSettingsGroupNames.AttributeFallbackValues)
                .Add(OptionsViewModelFactory.CreateAttributeFallbackValuesViewModel(ImportOptions.MergeOptions.AttributeFallbackValues, Configuration, CatalogCollection));

            CreateParserSettingGroup(ParserSettingsGroupNames.PathRules)
                .Add(OptionsViewModelFactory.CreatePathRulesControlViewModel(_DatamyteParserOptions.PathRuleFragment, DatamyteParser.SuggestedMappingValues));

            CreateParserSettingGroup(ParserSettingsGroupNames.MandatoryFields)
                .Add(OptionsViewModelFactory.CreateMandatoryFieldsViewModel(_DatamyteParserOptions.MandatoryFieldFragment, DatamyteParser.SuggestedMappingValues));

            CreateParserSettingGroup(ParserSettingsGroupNames.Mapping)
                .Add(OptionsViewModelFactory.CreateMappingViewModel(Configuration,
                    CatalogCollection,
                    _DatamyteParserOptions.MappingFragment,
                    DatamyteParser.SupportedEntityRoles,
                    DatamyteParser.SuggestedMappingValues));

            // The sort sets the final order of the groups, whatever the order in which they were
            // created above.
            SortGroups();
        }

        protected override void SetParserOptions(ImportOptionsBase importOptions)
        {
            // If the options belong to another parser type, this cast throws InvalidCastException
            // during construction.
            _DatamyteParserOptions = (DatamyteParserOptions) importOptions.GetParserOptions();
        }
    }
}
