// Stand-in for the maker's UI utility library (Zenlelio.WELVIREL.PiWeb.UI.Util): clipboard access that does not throw when the clipboard is busy.
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace Zenlelio.WELVIREL.PiWeb.UI.Util {
	/// <summary>The WPF clipboard; a busy clipboard (COMException) reads as empty and ignores writes.</summary>
	public static class ClipboardSecure {
		public static bool ContainsText() {
			return Try(Clipboard.ContainsText);
		}

		public static string GetText() {
			return Try(Clipboard.GetText) ?? "";
		}

		public static void SetText(string text) {
			Try(() => { Clipboard.SetText(text); return true; });
		}

		public static void SetDataObject(object data) {
			Try(() => { Clipboard.SetDataObject(data, true); return true; });
		}

		public static void Clear() {
			Try(() => { Clipboard.Clear(); return true; });
		}

		private static T Try<T>(Func<T> action) {
			try {
				return action();
			} catch (COMException) {
				return default(T);
			}
		}
	}
}
