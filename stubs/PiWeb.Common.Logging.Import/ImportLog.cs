// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Logging.Import): the log of one import stage.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Zenlelio.WELVIREL.PiWeb.Common.Logging.Import {
	/// <summary>
	/// Records log entries (state, message, line, column, statement) of one import stage.
	/// </summary>
	public class ImportLog {
		private readonly List<LogEntry> _Entries = new List<LogEntry>();

		public ImportLog() : this(ImportLogType.Unspecific) {
		}

		public ImportLog(ImportLogType importLogType) : this(importLogType, string.Empty) {
		}

		public ImportLog(ImportLogType importLogType, string caption) : this(importLogType, caption, null) {
		}

		public ImportLog(ImportLogType importLogType, string caption, IEnumerable<LogEntry> entries) {
			ImportLogType = importLogType;
			Caption = caption;
			if (entries != null)
				_Entries.AddRange(entries);
		}

		public ImportLogType ImportLogType { get; }

		public string Caption { get; set; }

		public IEnumerable<LogEntry> LogEntries => _Entries.AsReadOnly();

		/// <summary>The most severe state of the entries; <see cref="LogState.Success"/> when there are none.</summary>
		public LogState LogState => _Entries.Count == 0 ? LogState.Success : _Entries.Max(entry => entry.State);

		/// <summary>All entry messages, one per line.</summary>
		public string LogMessage => string.Join(System.Environment.NewLine, _Entries.Select(entry => entry.Message));

		public bool IsEmpty() => _Entries.Count == 0;

		public void Clear() => _Entries.Clear();

		public void AddAll(IEnumerable<LogEntry> entries) {
			if (entries != null)
				_Entries.AddRange(entries);
		}

		public void AppendLogItem(LogState state, string message) {
			_Entries.Add(new LogEntry(state, message));
		}

		/// <summary>
		/// Adds an entry whose message names the (1-based) line and column and quotes the statement,
		/// e.g. "Line 3, column 7: Unknown keyword 'X'" followed by the statement on the next line.
		/// </summary>
		public void AppendStandardFormatedLogItem(LogState state, string message, int? line = null, int? column = null, string statementSource = null) {
			var text = new StringBuilder();
			if (line.HasValue) {
				text.AppendFormat(CultureInfo.InvariantCulture, "Line {0}", line.Value);
				if (column.HasValue)
					text.AppendFormat(CultureInfo.InvariantCulture, ", column {0}", column.Value);
				text.Append(": ");
			}
			text.Append(message);
			if (!string.IsNullOrEmpty(statementSource))
				text.Append(System.Environment.NewLine).Append(statementSource);
			_Entries.Add(new LogEntry(state, text.ToString()) { Line = line, Column = column, StatementSource = statementSource });
		}

		public override string ToString() => $"{ImportLogType} {Caption}: {LogState}, {_Entries.Count} entries";
	}
}
