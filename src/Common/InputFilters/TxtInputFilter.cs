using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.InputFilters
{
    /// <summary>
    ///     Filter, which picks precisely one valid txt-file per import-run.
    /// </summary>
    public class TxtInputFilter : IInputFilter
    {
        #region Constidors

        /// <summary>
        /// Beginning of the Flex txt files data header
        /// </summary>
        private const string FlexTxtDataHeaderPrefix = "#POINT";

        /// <summary>
        /// Beginning of the Evlelix txt file data header
        /// </summary>
        private const string EvlelixTxtDataHeaderPrefix = "$POINT";

        /// <summary>
        /// Valid extensions for the filter.
        /// </summary>
        private readonly HashSet<string> _ValidExtensions;

        #endregion

        #region Construction

        /// <summary>
        /// The extension set is copied and compared ignoring case, as in the other filters.
        /// </summary>
        public TxtInputFilter(IEnumerable<string> validExtensions)
        {
            if (validExtensions == null)
            {
                throw new ArgumentNullException("validExtensions");
            }
            _ValidExtensions = new HashSet<string>(validExtensions, StringComparer.OrdinalIgnoreCase);
        }

        #endregion

        #region implemented interface IInputFilter

        /// <summary>
        /// Filters the given input source list and returns a filtered list of input source(s), which this filter can handle.
        /// </summary>
        /// <param name="sources">The input sources to filter.</param>
        /// <param name="isIncompleteDecision">Delgate for checking, if a source is complete</param>
        /// <param name="incompleteHandler">Delegate for handling incomplete sources.</param>
        /// <param name="unavailableHandler">Delegate for handling sources, which are not available.</param>
        /// <param name="defectHandler">Delegate for handling defect sources.</param>
        /// <returns>
        /// a filtered list of input source(s), which this filter can handle.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// sources
        /// or
        /// isIncompleteDecision
        /// or
        /// incompleteHandler
        /// or
        /// unavailableHandler
        /// or
        /// defectHandler
        /// </exception>
        public List<IInputSource> FilterSources(IEnumerable<IInputSource> sources, Func<IInputSource, bool> isIncompleteDecision, Action<IInputSource> incompleteHandler, Action<IInputSource> unavailableHandler, Action<IInputSource, string, Exception> defectHandler)
        {
            if (sources == null)
            {
                throw new ArgumentNullException("sources");
            }
            if (isIncompleteDecision == null)
            {
                throw new ArgumentNullException("isIncompleteDecision");
            }
            if (incompleteHandler == null)
            {
                throw new ArgumentNullException("incompleteHandler");
            }
            if (unavailableHandler == null)
            {
                throw new ArgumentNullException("unavailableHandler");
            }
            if (defectHandler == null)
            {
                throw new ArgumentNullException("defectHandler");
            }

            // Picking only the first valid source
            var source = sources.FirstOrDefault(inputSource => IsValidTxtSource(inputSource, unavailableHandler, defectHandler));
            // The result is either empty or holds exactly one source, so callers never get null.
            return source == null ? new List<IInputSource>() : new[] { source }.ToList();
        }


        /// <summary>
        /// check if input source path has a valid extension
        /// and if the input source has a valid txt head, to be a valid txt file
        /// </summary>
        /// <param name="inputSource">The input source to filter.</param>
        /// <param name="unavailableHandler">Delegate for handling sources, which are not available.</param>
        /// <param name="defectHandler">Delegate for handling defect sources.</param>
        /// <returns></returns>
        private bool IsValidTxtSource(IInputSource inputSource,
                                      Action<IInputSource> unavailableHandler,
                                      Action<IInputSource, string, Exception> defectHandler)
        {
            // The cheap extension check runs first, so files with other extensions are never
            // opened or read.
            if (InputFilterHelper.GetExtensionIfValid(inputSource.GetSourceName(), _ValidExtensions) != null)
            {
                try
                {
                    // The header is decoded with the system ANSI code page, whatever encoding the
                    // import configuration names. The prefixes are plain ASCII, so they match
                    // under any ASCII-compatible code page.
                    using (TextReader sourceText = new StreamReader(inputSource.GetInputAsStream(), Encoding.Default))
                    {
                        // Every line is scanned, not just the first, so a header line may follow
                        // any number of preamble lines. A file without a header is read to its
                        // end.
                        var line = sourceText.ReadLine();
                        while (line != null)
                        {
                            // Either header style qualifies, and case is ignored, so "#point" or
                            // "$Point" also match.
                            if (line.StartsWith(EvlelixTxtDataHeaderPrefix,StringComparison.OrdinalIgnoreCase) 
                                || line.StartsWith(FlexTxtDataHeaderPrefix, StringComparison.OrdinalIgnoreCase))
                            {
                                return true;
                            }
                            line = sourceText.ReadLine();
                        }
                        // A readable file with a valid extension but no header line is rejected
                        // without calling any handler.
                        return false;
                    }
                }
                catch (ArgumentException ex)
                {
                    // Each of these exceptions means the file could not be opened. The source is
                    // reported as unavailable, not defect, and the filter moves on to the next
                    // source.
                    HandleFailedRead(ex, unavailableHandler, inputSource);
                }
                catch (NotSupportedException ex)
                {
                    HandleFailedRead(ex, unavailableHandler, inputSource);
                }
                catch (FileNotFoundException ex)
                {
                    HandleFailedRead(ex, unavailableHandler, inputSource);
                }
                catch (IOException ex)
                {
                    // IOException is the base of FileNotFoundException, so the more specific catch
                    // above must stay before this one.
                    HandleFailedRead(ex, unavailableHandler, inputSource);
                }
                catch (SecurityException ex)
                {
                    HandleFailedRead(ex, unavailableHandler, inputSource);
                }
                catch (UnauthorizedAccessException ex)
                {
                    HandleFailedRead(ex, unavailableHandler, inputSource);
                }
                catch (Exception ex)
                {
                    string message = "Could not read file \"" + inputSource.GetSourceFullName() + "\"";
                    Log.Warn(message, ex);
                    defectHandler(inputSource, message, ex);
                }
            }
            // Reached for a wrong extension or after any handled failure, so FirstOrDefault
            // continues with the next source.
            return false;
        }

        /// <summary>
        /// The failure is logged with its exception, then the source goes to the unavailable
        /// handler; nothing is thrown.
        /// </summary>
        private static void HandleFailedRead(Exception ex, Action<IInputSource> unavailableHandler, IInputSource inputSource)
        {
            string message = "Could not read file \"" + inputSource.GetSourceFullName() + "\"";
            Log.Warn(message, ex);
            unavailableHandler(inputSource);
        }

        #endregion

        #region Log

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger("TxtInputFilter");

        #endregion

    }
}
