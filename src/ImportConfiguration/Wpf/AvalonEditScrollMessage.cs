namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf {

	using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

	/// <summary>
	/// Message asking the preview text editor to scroll to a line.
	/// </summary>
	public class AvalonEditScrollMessage : IMessage {

		/// <summary>
		/// The line to scroll to, as the file positions count them.
		/// </summary>
		public int ScrollToLine { get; set; }
	}
}
