using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.InputFilters
{
    /// <summary>
    ///     Filter, which picks only the first valid file per import-run.
    /// </summary>
    public class SingleInputFilter : IInputFilter
    {
        #region Data

        /// <summary>
        /// Valid extensions for the filter.
        /// </summary>
        private readonly HashSet<string> _ValidExtensions;

        #endregion

        #region Construction

        /// <summary>
        /// The extension set is copied, so later changes to the caller's sequence do not affect
        /// this filter.
        /// </summary>
        public SingleInputFilter(IEnumerable<string> validExtensions)
        {
            if (validExtensions == null)
            {
                throw new ArgumentNullException("validExtensions");
            }
            // Matching ignores case, so ".CSV" and ".csv" count as the same extension.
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
            var result = new List<IInputSource>();
            foreach (var source in sources)
            {
                // Only the extension of the source name decides here; the file is not opened and
                // may not exist.
                if (InputFilterHelper.GetExtensionIfValid(source.GetSourceName(), _ValidExtensions) != null)
                {
                    // The first match in enumeration order wins; when the input has no match, an
                    // empty list is returned rather than null.
                    result.Add(source);
                    // Stopping here keeps the result at no more than one entry, and any later
                    // sources are never enumerated.
                    break;
                }
            }
            return result;
        }

        #endregion
    }
}
