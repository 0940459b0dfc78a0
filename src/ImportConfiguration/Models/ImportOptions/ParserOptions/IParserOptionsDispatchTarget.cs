/*
 * Double dispatch over parser option types. A dispatcher's Dispatch receives a target, and
 * overload resolution on the static argument type picks the Call that matches each options class,
 * so a target handles every format without type checks. Adding an options type means adding an
 * overload here, which every implementation of the target must then provide.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions {

	public interface IParserOptionsDispatchTarget {

		void Call(CsvParserOptions parserOptions);

		void Call(TxtParserOptions parserOptions);

		void Call(DmoParserOptions parserOptions);

		void Call(InlParserOptions parserOptions);

		void Call(InsParserOptions parserOptions);

		void Call(PtxParserOptions parserOptions);

		void Call(WeldetroTransferParserOptions parserOptions);

		void Call(QdbImageParserOptions parserOptions);

		void Call(StatSvnParserOptions parserOptions);

		void Call(TestDummyParserOptions parserOptions);

		void Call(IpnParserOptions parserOptions);

		void Call(MdmParserOptions parserOptions);

		void Call(HolosAsciiParserOptions parserOptions);

		void Call(HolosEvlelixParserOptions parserOptions);

		void Call(DatamyteParserOptions parserOptions);

		void Call(MetrologParserOptions parserOptions);

		void Call(ValviviaZwiParserOptions parserOptions);

		void Call(PrfParserOptions parserOptions);

		void Call(FaroTxtParserOptions parserOptions);

		void Call(LegacyHgvXmlParserOptions parserOptions);
	}

	public interface IParserOptionsDispatcher {
		void Dispatch(IParserOptionsDispatchTarget optionsDispatchTarget);
	}
}
