/*
 * Visitor side of format dispatch, with one Call overload per import format type. A dispatcher can
 * pick the overload through the format's static type instead of a type switch. Adding a format
 * type means adding an overload here, and every implementer must then supply it or fail to
 * compile.
 */
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats.Generated;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats
{
	public interface IImportFormatDispatchTarget
	{
		/// <summary>
		/// Overloads bind at compile time by the argument's static type, so a caller needs the
		/// concrete format type in hand to reach the matching Call.
		/// </summary>
		void Call(ImportFormatDmo importFormat);
		void Call(ImportFormatTxt importFormat);
		void Call(ImportFormatInl importFormat);
		void Call(ImportFormatIns importFormat);
		void Call(ImportFormatLegacyPtx importFormat);
		void Call(ImportFormatLegacyCsv importFormat);
		void Call(ImportFormatLegacyQdb importFormat);
		void Call(ImportFormatTestDummy importFormat);
		void Call(ImportFormatWeldetroTransfer importFormat);
		void Call(ImportFormatStatSvn importFormat);
		void Call(ImportFormatIpn importFormat);
		void Call(ImportFormatMDM importFormat);
		void Call(ImportFormatHolosAscii importFormat);
		void Call(ImportFormatHolosEvlelix importFormat);
		void Call(ImportFormatDatamyte importFormat);
		void Call(ImportFormatMetrolog importFormat);
		void Call(ImportFormatValviviaZwi importFormat);
		void Call(ImportFormatPrf importFormat);
		void Call(ImportFormatFaroTxt importFormat);
		void Call(ImportFormatLegacyHgvXml importFormat);
	}
}
