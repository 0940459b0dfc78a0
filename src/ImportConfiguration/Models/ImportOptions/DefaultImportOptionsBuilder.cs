/*
 * Builds a default options object for an import format through double dispatch. Build creates a
 * throwaway builder, and CreateOptions passes it to the format's Dispatch, which calls back the
 * Call overload for the format's concrete type. That overload stores an ImportOptions<T> in
 * _Result, pairing the format's parser options type with that format's own FormatProvider. _Result
 * is the only state and matters only during a single dispatch.
 */
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats.Generated;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions
{
	public class DefaultImportOptionsBuilder : IImportFormatDispatchTarget
	{
		/// <summary>
		/// Written by whichever Call overload Dispatch invokes, and read back right after; it is
		/// null outside CreateOptions.
		/// </summary>
		private ImportOptionsBase _Result;

		/// <summary>
		/// A new builder per call gives each call its own _Result, so results from separate Build
		/// calls cannot mix.
		/// </summary>
		public static ImportOptionsBase Build(AbstractImportFormat importFormat)
		{
			return new DefaultImportOptionsBuilder().CreateOptions(importFormat);
		}

		private ImportOptionsBase CreateOptions(AbstractImportFormat importFormat)
		{
			// Reset before dispatch: if Dispatch invokes no Call overload, the method returns null
			// rather than an earlier result.
			_Result = null;
			importFormat.Dispatch(this);
			var result = _Result;
			// Cleared so the builder keeps no reference to the options it returned.
			_Result = null;
			return result;
		}

		public void Call(ImportFormatDmo importFormat)
		{
			// Every overload follows this pattern: the generic argument chooses the parser options
			// type, and the provider lets the ImportOptionsBase constructor set ImportFormat
			// through GetFormat, so the format in the result comes from the provider, not from the
			// importFormat argument.
			_Result = new ImportOptions<DmoParserOptions>(new ImportFormatDmo.FormatProvider());
		}

		public void Call(ImportFormatTxt importFormat)
		{
			_Result = new ImportOptions<TxtParserOptions>(new ImportFormatTxt.FormatProvider());
		}

		public void Call(ImportFormatInl importFormat)
		{
			_Result = new ImportOptions<InlParserOptions>(new ImportFormatInl.FormatProvider());
		}

		public void Call(ImportFormatIns importFormat)
		{
			_Result = new ImportOptions<InsParserOptions>(new ImportFormatIns.FormatProvider());
		}

		public void Call(ImportFormatLegacyPtx importFormat)
		{
			_Result = new ImportOptions<PtxParserOptions>(new ImportFormatLegacyPtx.FormatProvider());
		}

		public void Call(ImportFormatLegacyCsv importFormat)
		{
			_Result = new ImportOptions<CsvParserOptions>(new ImportFormatLegacyCsv.FormatProvider());
		}

		public void Call(ImportFormatLegacyQdb importFormat)
		{
			_Result = new ImportOptions<QdbImageParserOptions>(new ImportFormatLegacyQdb.FormatProvider());
		}

		public void Call(ImportFormatTestDummy importFormat)
		{
			_Result = new ImportOptions<TestDummyParserOptions>(new ImportFormatTestDummy.FormatProvider());
		}

		public void Call(ImportFormatWeldetroTransfer importFormat)
		{
			_Result = new ImportOptions<WeldetroTransferParserOptions>(new ImportFormatWeldetroTransfer.FormatProvider());
		}

		public void Call(ImportFormatStatSvn importFormat)
		{
			_Result = new ImportOptions<StatSvnParserOptions>(new ImportFormatStatSvn.FormatProvider());
		}

		public void Call(ImportFormatIpn importFormat)
		{
			_Result = new ImportOptions<IpnParserOptions>(new ImportFormatIpn.FormatProvider());
		}

		public void Call(ImportFormatMDM importFormat)
		{
			_Result = new ImportOptions<MdmParserOptions>(new ImportFormatMDM.FormatProvider());
		}

		public void Call(ImportFormatHolosAscii importFormat)
		{
			_Result = new ImportOptions<HolosAsciiParserOptions>(new ImportFormatHolosAscii.FormatProvider());
		}

		public void Call(ImportFormatHolosEvlelix importFormat)
		{
			_Result = new ImportOptions<HolosEvlelixParserOptions>(new ImportFormatHolosEvlelix.FormatProvider());
		}

		public void Call(ImportFormatDatamyte importFormat)
		{
			_Result = new ImportOptions<DatamyteParserOptions>(new ImportFormatDatamyte.FormatProvider());
		}

		public void Call(ImportFormatMetrolog importFormat)
		{
			_Result = new ImportOptions<MetrologParserOptions>(new ImportFormatMetrolog.FormatProvider());
		}

		public void Call(ImportFormatValviviaZwi importFormat)
		{
			_Result = new ImportOptions<ValviviaZwiParserOptions>(new ImportFormatValviviaZwi.FormatProvider());
		}

		public void Call(ImportFormatPrf importFormat)
		{
			_Result = new ImportOptions<PrfParserOptions>(new ImportFormatPrf.FormatProvider());
		}

		public void Call(ImportFormatFaroTxt importFormat)
		{
			_Result = new ImportOptions<FaroTxtParserOptions>(new ImportFormatFaroTxt.FormatProvider());
		}

		public void Call(ImportFormatLegacyHgvXml importFormat)
		{
			_Result = new ImportOptions<LegacyHgvXmlParserOptions>(new ImportFormatLegacyHgvXml.FormatProvider());
		}
	}
}
