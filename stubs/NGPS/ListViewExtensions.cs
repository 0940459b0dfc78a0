// Stand-in for the maker's WinForms helpers (Zenlelio.WELVIREL.NGPS): extended list-view styles.
using System.Windows.Forms;

namespace Zenlelio.WELVIREL.NGPS {
	public static class ListViewExtensions {
		/// <summary>Turns on the extended styles the lists use: full-row selection.</summary>
		public static void EnableExtendedStyles(this ListView listView) {
			listView.FullRowSelect = true;
		}
	}
}
