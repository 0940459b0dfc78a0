// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Logging.Import): the severity of an import log entry.
namespace Zenlelio.WELVIREL.PiWeb.Common.Logging.Import {
	/// <summary>
	/// Severity of a log entry, ordered from least to most severe (callers compare with &gt;).
	/// </summary>
	public enum LogState {
		Success,
		Info,
		/// <summary>The same level as <see cref="Info"/>.</summary>
		Information = Info,
		InvalidValueSkipped,
		Caution,
		Warning,
		Error
	}
}
