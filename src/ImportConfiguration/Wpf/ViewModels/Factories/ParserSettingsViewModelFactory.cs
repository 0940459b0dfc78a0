/*
 * Picks the settings screen for an import format by double dispatch. GetImportOptionsList wraps
 * the import options, configuration and catalogs in a DispatchTarget. It asks the parser options
 * to Dispatch to that target and then reads back Result. The parser options select the Call
 * overload of their own type. That overload builds the screen view model from the three stored
 * values.
 */
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.Factories
{
	/// <summary>
	/// Creates the settings screen of a format from its import options: the parser options pick
	/// the screen through <see cref="IParserOptionsDispatchTarget"/>. Formats without a screen
	/// (StatSvn, LegacyHgvXml) give null.
	/// </summary>
	public static class ParserSettingsViewModelFactory
	{
		public static AbstractParserSettingsViewModel GetImportOptionsList(ImportOptionsBase importOptions, Configuration configuration, CatalogCollection catalogs)
		{
			// A new target is made for each call, so no result carries over from an earlier
			// lookup.
			var target = new DispatchTarget(importOptions, configuration, catalogs);
			// If GetParserOptions returns null, Dispatch is skipped and Result keeps its default
			// of null.
			importOptions.GetParserOptions()?.Dispatch(target);
			return target.Result;
		}

		private class DispatchTarget : IParserOptionsDispatchTarget
		{
			private readonly ImportOptionsBase _ImportOptions;
			private readonly Configuration _Configuration;
			private readonly CatalogCollection _Catalogs;

			public DispatchTarget(ImportOptionsBase importOptions, Configuration configuration, CatalogCollection catalogs)
			{
				_ImportOptions = importOptions;
				_Configuration = configuration;
				_Catalogs = catalogs;
			}

			/// <summary>
			/// This holds whatever the Call overload that ran assigned; it is null until one runs.
			/// </summary>
			public AbstractParserSettingsViewModel Result { get; private set; }

			/// <summary>
			/// Each screen gets the whole import options rather than the parser options argument,
			/// which every overload ignores.
			/// </summary>
			public void Call(CsvParserOptions parserOptions) => Result = new CsvViewModel(_ImportOptions, _Configuration, _Catalogs);

			public void Call(TxtParserOptions parserOptions) => Result = new EvlelixTxtViewModel(_ImportOptions, _Configuration, _Catalogs);

			public void Call(DmoParserOptions parserOptions) => Result = new DmoViewModel(_ImportOptions, _Configuration, _Catalogs);

			public void Call(InlParserOptions parserOptions) => Result = new InlViewModel(_ImportOptions, _Configuration, _Catalogs);

			/// <summary>
			/// INS options open the InsvViewModel screen.
			/// </summary>
			public void Call(InsParserOptions parserOptions) => Result = new InsvViewModel(_ImportOptions, _Configuration, _Catalogs);

			public void Call(PtxParserOptions parserOptions) => Result = new PtxViewModel(_ImportOptions, _Configuration, _Catalogs);

			public void Call(WeldetroTransferParserOptions parserOptions) => Result = new WeldetroTransferViewModel(_ImportOptions, _Configuration, _Catalogs);

			public void Call(QdbImageParserOptions parserOptions) => Result = new QdbImageViewModel(_ImportOptions, _Configuration, _Catalogs);

			/// <summary>
			/// Setting null here gives the caller the same answer as options with no parser options
			/// at all.
			/// </summary>
			public void Call(StatSvnParserOptions parserOptions) => Result = null;

			/// <summary>
			/// Test dummy options get a screen of their own like any real format.
			/// </summary>
			public void Call(TestDummyParserOptions parserOptions) => Result = new TestDummyViewModel(_ImportOptions, _Configuration, _Catalogs);

			public void Call(IpnParserOptions parserOptions) => Result = new IpnViewModel(_ImportOptions, _Configuration, _Catalogs);

			public void Call(MdmParserOptions parserOptions) => Result = new MdmViewModel(_ImportOptions, _Configuration, _Catalogs);

			public void Call(HolosAsciiParserOptions parserOptions) => Result = new HolosAsciiViewModel(_ImportOptions, _Configuration, _Catalogs);

			public void Call(HolosEvlelixParserOptions parserOptions) => Result = new HolosEvlelixViewModel(_ImportOptions, _Configuration, _Catalogs);

			public void Call(DatamyteParserOptions parserOptions) => Result = new DatamyteViewModel(_ImportOptions, _Configuration, _Catalogs);

			public void Call(MetrologParserOptions parserOptions) => Result = new MetrologViewModel(_ImportOptions, _Configuration, _Catalogs);

			public void Call(ValviviaZwiParserOptions parserOptions) => Result = new ValviviaZwiViewModel(_ImportOptions, _Configuration, _Catalogs);

			public void Call(PrfParserOptions parserOptions) => Result = new PrfViewModel(_ImportOptions, _Configuration, _Catalogs);

			public void Call(FaroTxtParserOptions parserOptions) => Result = new FaroTxtViewModel(_ImportOptions, _Configuration, _Catalogs);

			public void Call(LegacyHgvXmlParserOptions parserOptions) => Result = null;
		}
	}
}
