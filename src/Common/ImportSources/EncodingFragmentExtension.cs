using System;
using System.Text;

using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using log4net;
using ILog = log4net.ILog;
using LogManager = log4net.LogManager;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources
{
    /// <summary>
    /// Extend functionality for fragement "Encoding"
    /// </summary>
    public static class EncodingFragmentExtension
    {
        /// <summary>
        /// Convert fragment into Encoding with log message
        /// </summary>
        /// <param name="fragment">fragment for encoding of file content</param>
        /// <param name="importLog">import log</param>
        /// <returns>Ecoding. if environment is undefined, returns default encoding</returns>
        public static Encoding GetEncodingOrDefault(this EncodingFragment fragment, ImportLog importLog)
        {
            // A missing fragment is not an error and falls back silently, without writing a log
            // entry.
            if (fragment == null)
            {
                return Encoding.Default;
            }

            try
            {
                // Any failure, usually an unknown encoding name, is caught here, so callers always
                // get an encoding back.
                return GetEncoding(fragment);
            }
            catch (Exception ex)
            {
                string message = "Cannot find encoding with name: " + fragment.EncodingName + ". Using default encoding instead (" + Encoding.Default.WebName + ").";
                // The import log is optional. The parameterless overload passes null, and then
                // only log4net receives the message.
                importLog?.AppendStandardFormatedLogItem(LogState.Warning, message, null, null, null);

                Log.Error(message, ex);
                return Encoding.Default;
            }
        }

        /// <summary>
        /// Convert fragment into Encoding
        /// </summary>
        /// <param name="fragment">import log</param>
        /// <returns>Ecoding. if environment is undefined or not found, returns default encoding</returns>
        public static Encoding GetEncodingOrDefault(this EncodingFragment fragment)
        {
            // Same fallback behaviour as above, without writing an entry to the import log.
            return GetEncodingOrDefault(fragment, null);
        }

        /// <summary>
        /// Convert fragment into Encoding
        /// </summary>
        /// <param name="fragment">fragment for encoding of file content</param>
        /// <returns>Ecoding. if environment is undefined, returns default encoding</returns>
        private static Encoding GetEncoding(EncodingFragment fragment)
        {
            // The configured name is used only when the user set it; otherwise the system default
            // applies even if a name is present.
            if (!fragment.DefinedByUser)
            {
                return Encoding.Default;
            }

            // This throws ArgumentException for unknown names, which the caller turns into the
            // default encoding.
            return Encoding.GetEncoding(fragment.EncodingName);
        }

        private static readonly ILog Log = LogManager.GetLogger("EncodingFragmentExtension");     
    }
}
