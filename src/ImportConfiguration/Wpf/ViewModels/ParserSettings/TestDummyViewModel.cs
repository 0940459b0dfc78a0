/*
 * Builds the parser settings groups for the TestDummyTreeImportParser. SetParserOptions keeps the
 * typed TestDummyParserOptions. CreateParserSettings adds the common groups, then the attribute
 * fallback values, mandatory fields and mapping groups, and finally sorts them.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.TestDummy;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings
{
    /// <summary>
    /// Parser settings view model for the <see cref="TestDummyTreeImportParser"/>.
    /// </summary>	
    public sealed class TestDummyViewModel : AbstractParserSettingsViewModel
    {
        private TestDummyParserOptions _TestDummyParserOptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="TestDummyViewModel"/> class.
        /// </summary>
        /// <param name="importOptions">The <see cref="ImportOptionsBase"/>.</param>
        /// <param name="configuration">The <see cref="Configuration"/>.</param>
        /// <param name="catalogCollection">The <see cref="CatalogCollection"/>.</param>
        public TestDummyViewModel(ImportOptionsBase importOptions, Configuration configuration, CatalogCollection catalogCollection)
            : base(importOptions, configuration, catalogCollection)
        {
            // Depends on _TestDummyParserOptions being set before this call, since the mandatory
            // field and mapping steps read its fragments.
            CreateParserSettings();
        }

        /// <inheritdoc cref="AbstractParserSettingsViewModel.CreateParserSettings" />
        public override void CreateParserSettings()
        {
            // Unlike the Qdb image settings, no General group is created here.
            CreateAndAddCommonParserSettingsViews();
            CreateParserSettingGroup(ParserSettingsGroupNames.AttributeFallbackValues).Add(OptionsViewModelFactory.CreateAttributeFallbackValuesViewModel(base.ImportOptions.MergeOptions.AttributeFallbackValues, base.Configuration, base.CatalogCollection));
            // A fresh empty list is passed as the last argument here and again for the mapping
            // view, so the two calls never share one list instance.
            CreateParserSettingGroup(ParserSettingsGroupNames.MandatoryFields).Add(OptionsViewModelFactory.CreateMandatoryFieldsViewModel(_TestDummyParserOptions.MandatoryFieldFragment, new List<string>()));
            // The mapping view receives the entity roles declared in
            // TestDummyTreeImportParser.SupportedEntityRoles along with this parser's mapping
            // fragment.
            CreateParserSettingGroup(ParserSettingsGroupNames.Mapping).Add(OptionsViewModelFactory.CreateMappingViewModel(Configuration, CatalogCollection, _TestDummyParserOptions.MappingFragment, TestDummyTreeImportParser.SupportedEntityRoles, new List<string>()));

            SortGroups();
        }

        /// <inheritdoc />
        protected override void SetParserOptions(ImportOptionsBase importOptions)
        {
            // The cast throws InvalidCastException if the import options hold parser options of
            // another type; a null result passes the cast and fails only once CreateParserSettings
            // reads a fragment.
            _TestDummyParserOptions = (TestDummyParserOptions)importOptions.GetParserOptions();
        }
    }
}
