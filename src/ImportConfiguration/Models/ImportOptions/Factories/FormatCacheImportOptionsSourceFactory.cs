namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories
{
    #region using...

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Newtonsoft.Json.Linq;

    using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories.Exceptions;
    using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation;
    using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;

    #endregion

    /// <summary>
    /// An import options source factory based on an existing cache.
    /// </summary>
    public class FormatCacheImportOptionsSourceFactory : IImportOptionsSourceFactory
    {
        /// <summary>
        /// The cache of import options available in its collection.
        /// </summary>
        private readonly ICollection<ImportOptionsSource> _ImportOptionsCache;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormatCacheImportOptionsSourceFactory"/> class using an existing
        /// collection of import option sources.
        /// </summary>
        /// <param name="importOptionsCache">An existing collectio of import options.</param>
        public FormatCacheImportOptionsSourceFactory(ICollection<ImportOptionsSource> importOptionsCache)
        {
            if (importOptionsCache == null)
            {
                throw new ArgumentNullException("importOptionsCache");
            }

            this._ImportOptionsCache = importOptionsCache;
        }

        #region Implementation of IImportOptionsSourceFactory

        /// <summary>
        /// Provides an import option source for the given import format.
        /// </summary>
        /// <remarks>
        /// The given format will be matched against the source import format. If multiple
        /// matches are found, the first match is returned. If no match is found, null is returned.
        /// </remarks>
        /// <param name="importFormat">The format resp. source format.</param>
        /// <returns>The import option source or null if no match was found.</returns>
        public ImportOptionsSource CreateImportOptionsSource(AbstractImportFormat importFormat)
        {
            ImportOptionsSource result = null;
            // Matching uses reference equality of the format, so only the same format instance
            // finds a cached source.
            if (this._ImportOptionsCache.Count > 0)
            {
                // The first matching entry wins when the cache holds several for one format.
                result = this._ImportOptionsCache.FirstOrDefault(item => item.GetConfigurationFormat() == importFormat);
            }

            return result;
        }

        #endregion

        public override string ToString()
        {
            return string.Format("FormatCacheImportOptionsSourceFactory");
        }
    }
}
