namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories
{
    #region using...

    using System.Collections.Generic;

    using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;

    #endregion

    /// <summary>
    /// A import options factory with a hirarchy of factories.
    /// </summary>
    public class HierarchicImportOptionsSourceFactory : IImportOptionsSourceFactory
    {
        private readonly List<IImportOptionsSourceFactory> _Factories = new List<IImportOptionsSourceFactory>();

        /// <summary>
        /// Order of adding is the order of precedence; a null factory causes a
        /// NullReferenceException when searching.
        /// </summary>
        public void AddFactory(IImportOptionsSourceFactory factory)
        {
            this._Factories.Add(factory);
        }

        #region Implementation of IImportOptionsSourceFactory

        /// <summary>
        /// Provides an import option source for the given import format.
        /// This method will iterate through the factories in the internal collection and will return the first non-null result.
        /// </summary>
        /// <param name="importFormat">The format resp. source format.</param>
        /// <returns>The import option source or null if no factory provided one.</returns>
        public ImportOptionsSource CreateImportOptionsSource(AbstractImportFormat importFormat)
        {
            ImportOptionsSource result = null;

            foreach (var factory in this._Factories)
            {
                result = factory.CreateImportOptionsSource(importFormat);
                if (result != null)
                {
                    break;
                }
            }

            // Null when no factory is added or none supplies a source.
            return result;
        }

        #endregion

        public override string ToString()
        {
            return "HierarchicImportOptionsSourceFactory";
        }
    }
}
