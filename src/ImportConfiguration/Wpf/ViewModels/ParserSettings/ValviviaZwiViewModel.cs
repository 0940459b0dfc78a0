/*
 * Fills the screen after the base constructor has stored the options and SetParserOptions has cast
 * them. Path rules, mandatory fields and mapping take their suggested values, and mapping also
 * takes its entity roles, from ValviviaZwiParser. Fallback values come from the shared
 * MergeOptions. Groups are created in a fixed order and then reordered by SortGroups.
 */
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.ValviviaZwi;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings
{
    /// <summary>
    /// Settings screen for the ValviviaZwi format. Its general group holds the custom extension
    /// mapping and the encoding options. The screen also has an external tools group.
    /// </summary>
    public sealed class ValviviaZwiViewModel : AbstractParserSettingsViewModel
    {
        /// <summary>
        /// Set by SetParserOptions from inside the base constructor. It is null before that call.
        /// </summary>
        ValviviaZwiParserOptions _ValviviaZwiParserOptions;

        public ValviviaZwiViewModel(ImportOptionsBase importOptions, Configuration configuration, CatalogCollection catalogCollection) : base(importOptions, configuration, catalogCollection)
        {
            // This runs after the base constructor, so _ValviviaZwiParserOptions has already been
            // assigned by SetParserOptions.
            CreateParserSettings();
        }

        public override void CreateParserSettings()
        {
            var generalGroup = CreateParserSettingGroup(ParserSettingsGroupNames.General);

            // The factory creates this view model without a fragment. The next line gives it the
            // ValviviaZwi fragment, and only then is it added to the group.
            var customExtensionParserOptionsViewModel = OptionsViewModelFactory.CreateCustomExtensionMappingViewModel();

            // Only the ValviviaZwi fragment is set on this view model. Its other fragment
            // properties are left as the factory returned them.
            customExtensionParserOptionsViewModel.ValviviaZwiFragment = _ValviviaZwiParserOptions.ValviviaZwiFragment;

            generalGroup.Add(customExtensionParserOptionsViewModel);

            generalGroup.Add(OptionsViewModelFactory.CreateEncodingParserOptionsViewModel(_ValviviaZwiParserOptions.EncodingFragment));

            // Adds the merging, catalogs and comment groups between the general group and the
            // format-specific groups.
            CreateAndAddCommonParserSettingsViews();

            CreateParserSettingGroup(ParserSettingsGroupNames.AttributeFallbackValues)
                .Add(OptionsViewModelFactory.CreateAttributeFallbackValuesViewModel(ImportOptions.MergeOptions.AttributeFallbackValues, Configuration, CatalogCollection));

            CreateParserSettingGroup(ParserSettingsGroupNames.PathRules)
                .Add(OptionsViewModelFactory.CreatePathRulesControlViewModel(_ValviviaZwiParserOptions.PathRuleFragment, ValviviaZwiParser.SuggestedMappingValues));

            CreateParserSettingGroup(ParserSettingsGroupNames.MandatoryFields)
                .Add(OptionsViewModelFactory.CreateMandatoryFieldsViewModel(_ValviviaZwiParserOptions.MandatoryFieldFragment, ValviviaZwiParser.SuggestedMappingValues));

            CreateParserSettingGroup(ParserSettingsGroupNames.Mapping)
                .Add(OptionsViewModelFactory.CreateMappingViewModel(Configuration,
                    CatalogCollection,
                    _ValviviaZwiParserOptions.MappingFragment,
                    ValviviaZwiParser.SupportedEntityRoles,
                    ValviviaZwiParser.SuggestedMappingValues));

            // Created last, but its final place is decided by the sort that follows.
            CreateParserSettingGroup(ParserSettingsGroupNames.ExternalTools)
                .Add(OptionsViewModelFactory.CreateExternalToolsViewModel(_ValviviaZwiParserOptions.ExternalToolsFragment));

            // Sorts every group in the list, the common groups included.
            SortGroups();
        }

        protected override void SetParserOptions(ImportOptionsBase importOptions)
        {
            // A direct cast, so options of any other type throw InvalidCastException while the
            // base constructor is still running.
            _ValviviaZwiParserOptions = (ValviviaZwiParserOptions) importOptions.GetParserOptions();
        }
    }
}
