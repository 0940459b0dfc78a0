// Stand-in for the maker's logging library (Zenlelio.WELVIREL.PiWeb.Logging.LogAdapter.Messages.MessageLog): collects messages for the caller to show or log.
using System;
using System.Collections.Generic;
using log4net.Core;

namespace Zenlelio.WELVIREL.PiWeb.Logging.LogAdapter.Messages.MessageLog {
	/// <summary>One collected message.</summary>
	public class LevelMessage {
		public LevelMessage(Level level, string message, Exception exception = null) {
			Level = level;
			Message = message;
			Exception = exception;
		}

		public Level Level { get; }
		public string Message { get; }
		public Exception Exception { get; }
	}

	/// <summary>Collects messages with their level.</summary>
	public class LevelMessageBuffer {
		private readonly List<LevelMessage> _Messages = new List<LevelMessage>();

		public void Add(Level level, string message, Exception exception = null) {
			_Messages.Add(new LevelMessage(level, message, exception));
		}

		public IReadOnlyList<LevelMessage> GetMessages() {
			return _Messages;
		}
	}

	public static class MessageLogHelper {
		/// <summary>Records the exception as an error message.</summary>
		public static void LogMessageException(LevelMessageBuffer buffer, Exception exception) {
			buffer?.Add(Level.Error, exception.Message, exception);
		}
	}
}
