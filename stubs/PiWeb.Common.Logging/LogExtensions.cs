// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Logging): log4net extensions.
using System.Globalization;
using log4net;
using log4net.Core;

namespace Zenlelio.WELVIREL.PiWeb.Common.Logging {
	public static class LogExtensions {
		/// <summary>Logs a formatted message at log4net's TRACE level.</summary>
		public static void TraceFormat(this ILog log, string format, params object[] args) {
			if (log.Logger.IsEnabledFor(Level.Trace))
				log.Logger.Log(typeof(LogExtensions), Level.Trace, string.Format(CultureInfo.InvariantCulture, format, args), null);
		}
	}
}
