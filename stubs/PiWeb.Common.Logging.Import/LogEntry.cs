// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Logging.Import): one entry of an import log.
namespace Zenlelio.WELVIREL.PiWeb.Common.Logging.Import {
	public class LogEntry {
		public LogEntry(LogState state, string message) : this(state, message, message) {
		}

		/// <param name="invariantMessage">The message in the invariant language, for log files.</param>
		public LogEntry(LogState state, string message, string invariantMessage) {
			State = state;
			Message = message;
			InvariantMessage = invariantMessage;
		}

		public LogState State { get; }

		/// <summary>The message as shown, including line, column and statement when given.</summary>
		public string Message { get; }

		public string InvariantMessage { get; }

		/// <summary>1-based line in the source file, if known.</summary>
		public int? Line { get; set; }

		/// <summary>1-based column in the source line, if known.</summary>
		public int? Column { get; set; }

		/// <summary>The source text the entry refers to, if known.</summary>
		public string StatementSource { get; set; }

		public override string ToString() => $"{State}: {Message}";
	}
}
