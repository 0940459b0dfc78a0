// Stand-in for the maker's UI utility library (Zenlelio.WELVIREL.PiWeb.UI.Util): modal WPF windows owned by the window of an element.
using System.Windows;

namespace Zenlelio.WELVIREL.PiWeb.UI.Util {
	public static class WindowExtensions {
		/// <summary>Shows the window modally, owned by the window that holds the element.</summary>
		public static bool? ShowDialogInterop(this Window window, DependencyObject owner) {
			window.Owner = owner == null ? null : Window.GetWindow(owner);
			return window.ShowDialog();
		}
	}
}
