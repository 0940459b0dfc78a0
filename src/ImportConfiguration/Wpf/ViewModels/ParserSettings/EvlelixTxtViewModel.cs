/*
 * The screen is built in the order set by the base class. During base construction,
 * SetParserOptions casts the options, and then the constructor calls CreateParserSettings. The
 * general group holds the extended options and the encoding options. After the common groups come
 * fallback values, path rules, mandatory fields, mapping and external tools, and SortGroups then
 * reorders all of them.
 */
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.EvlelixTxt;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings
{
    /// <summary>
    /// Settings screen for the EvlelixTxt format. It uses TxtParserOptions and takes its suggested
    /// values and entity roles from TxtTreeImportParser. The screen includes an external tools
    /// group.
    /// </summary>
    public sealed class EvlelixTxtViewModel : AbstractParserSettingsViewModel
    {
        /// <summary>
        /// Assigned from the base constructor through SetParserOptions. CreateParserSettings reads
        /// its fragments, so it is set before that method runs.
        /// </summary>
        TxtParserOptions _TxtParserOptions;

        public EvlelixTxtViewModel(ImportOptionsBase importOptions, Configuration configuration, CatalogCollection catalogCollection) : base(importOptions, configuration, catalogCollection)
        {
            CreateParserSettings();
        }

        public override void CreateParserSettings()
        {
            var generalGroup = CreateParserSettingGroup(ParserSettingsGroupNames.General);

            // The extended options come first in the general group and the encoding options
            // second.
            generalGroup.Add(OptionsViewModelFactory.CreateExtendedParserOptionsViewModel(_TxtParserOptions.ExtendedFragment));
            generalGroup.Add(OptionsViewModelFactory.CreateEncodingParserOptionsViewModel(_TxtParserOptions.EncodingFragment));

            CreateAndAddCommonParserSettingsViews();

            CreateParserSettingGroup(ParserSettingsGroupNames.AttributeFallbackValues)
                .Add(OptionsViewModelFactory.CreateAttributeFallbackValuesViewModel(ImportOptions.MergeOptions.AttributeFallbackValues, Configuration, CatalogCollection));

            CreateParserSettingGroup(ParserSettingsGroupNames.PathRules)
                .Add(OptionsViewModelFactory.CreatePathRulesControlViewModel(_TxtParserOptions.PathRuleFragment, TxtTreeImportParser.SuggestedMappingValues));

            CreateParserSettingGroup(ParserSettingsGroupNames.MandatoryFields)
                .Add(OptionsViewModelFactory.CreateMandatoryFieldsViewModel(_TxtParserOptions.MandatoryFieldFragment, TxtTreeImportParser.SuggestedMappingValues));

            CreateParserSettingGroup(ParserSettingsGroupNames.Mapping)
                .Add(OptionsViewModelFactory.CreateMappingViewModel(Configuration,
                    CatalogCollection,
                    _TxtParserOptions.MappingFragment,
                    TxtTreeImportParser.SupportedEntityRoles,
                    TxtTreeImportParser.SuggestedMappingValues));

            // The external tools group is created after the mapping group, but this does not
            // decide its place, because the sort below sets the final order.
            CreateParserSettingGroup(ParserSettingsGroupNames.ExternalTools)
                .Add(OptionsViewModelFactory.CreateExternalToolsViewModel(_TxtParserOptions.ExternalToolsFragment));

            // Reorders every group, including the common groups added earlier.
            SortGroups();
        }

        protected override void SetParserOptions(ImportOptionsBase importOptions)
        {
            // A direct cast, so options that are not TxtParserOptions throw InvalidCastException
            // during base construction.
            _TxtParserOptions = (TxtParserOptions) importOptions.GetParserOptions();
        }
    }
}
