/*
 * Builds the settings groups for PTX imports. This class creates no general group of its own. It
 * adds only the common views and an attribute fallback values group fed from the merge options,
 * and sorts them. SetParserOptions still casts the import options' parser options to
 * PtxParserOptions.
 */
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings
{
    public sealed class PtxViewModel : AbstractParserSettingsViewModel
    {
        PtxParserOptions _PtxParserOptions;

        public PtxViewModel(ImportOptionsBase importOptions, Configuration configuration, CatalogCollection catalogCollection)
            : base(importOptions, configuration, catalogCollection)
        {
            CreateParserSettings();
        }

        public override void CreateParserSettings()
        {
            // The common views are the first thing added, because no format-specific general group
            // is created beforehand.
            CreateAndAddCommonParserSettingsViews();

            ParserSettingGroup attributeFallbackValuesGroup = CreateParserSettingGroup(ParserSettingsGroupNames.AttributeFallbackValues);
            attributeFallbackValuesGroup.Add(OptionsViewModelFactory.CreateAttributeFallbackValuesViewModel(ImportOptions.MergeOptions.AttributeFallbackValues, Configuration, CatalogCollection));

            // Called after the fallback group exists, so it takes part in the sort.
            SortGroups();
        }

        protected override void SetParserOptions(ImportOptionsBase importOptions)
        {
            // Throws InvalidCastException when the options are not PtxParserOptions.
            _PtxParserOptions = (PtxParserOptions)importOptions.GetParserOptions();
        }
    }
}
