// Stand-in for the maker's WinForms helpers (Zenlelio.WELVIREL.NGPS.Globals): the default control font.
using System.Drawing;
using System.Windows.Forms;

namespace Zenlelio.WELVIREL.NGPS.Globals {
	public static class ControlFontExtensions {
		/// <summary>Gives the control the system's message-box font, which its children inherit.</summary>
		public static void ApplyDefaultControlFont(this Control control) {
			control.Font = SystemFonts.MessageBoxFont;
		}
	}
}
