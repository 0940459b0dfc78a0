/*
 * Builds the settings groups for PRF imports from one PrfParserOptions object. Its general group
 * holds only a concatenation editor. Besides the common views, it adds just the attribute fallback
 * values group, with no path rule, mandatory field or mapping groups. The constructor calls
 * CreateParserSettings after the base class, and it reads the field that SetParserOptions filled.
 */
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings
{
    public sealed class PrfViewModel : AbstractParserSettingsViewModel
    {
        /// <summary>
        /// Only SetParserOptions writes this field, and CreateParserSettings reads it from the
        /// constructor.
        /// </summary>
        PrfParserOptions _PrfParserOptions;

        public PrfViewModel(ImportOptionsBase importOptions, Configuration configuration, CatalogCollection catalogCollection)
            : base(importOptions, configuration, catalogCollection)
        {
            CreateParserSettings();
        }

        public override void CreateParserSettings()
        {
            ParserSettingGroup generalSettingsGroup = CreateParserSettingGroup(ParserSettingsGroupNames.General);
            // Unlike most formats, the general group here has no encoding editor.
            generalSettingsGroup.Add(OptionsViewModelFactory.CreateConcatenationViewModel(_PrfParserOptions.ConcatenationFragment));
            CreateAndAddCommonParserSettingsViews();

            ParserSettingGroup attributeFallbackValuesGroup = CreateParserSettingGroup(ParserSettingsGroupNames.AttributeFallbackValues);
            attributeFallbackValuesGroup.Add(OptionsViewModelFactory.CreateAttributeFallbackValuesViewModel(ImportOptions.MergeOptions.AttributeFallbackValues, Configuration, CatalogCollection));

            // Runs after the fallback group is created, so it is included in the sort.
            SortGroups();
        }

        protected override void SetParserOptions(ImportOptionsBase importOptions)
        {
            _PrfParserOptions = (PrfParserOptions)importOptions.GetParserOptions();
        }
    }
}
