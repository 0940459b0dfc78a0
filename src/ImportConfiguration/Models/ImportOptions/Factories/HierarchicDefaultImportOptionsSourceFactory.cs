/*
 * Finds import options for a format by asking a fixed chain of factories in order: the user,
 * system and distributed default folders, then the compiled-in defaults. The first non-null source
 * wins. Because the compiled-in factory is last and never returns null, Build produces a source
 * even when no folder holds a file for the format.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories
{
    #region using...

    using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;

    #endregion

    /// <summary>
    /// An import options factory for the default factory hierarchy.
    /// </summary>
    public class HierarchicDefaultImportOptionsSourceFactory : IImportOptionsSourceFactory
    {   
        /// <summary>
        /// The default factory hierarchy in descending order (the first which returns an import options return value will be used).
        /// </summary>
        private static readonly IImportOptionsSourceFactory[] _DefaultFactories = new IImportOptionsSourceFactory[]
        {
            new FolderImportOptionsSourceFactory(EnumSettingDirs.UserDefault),
            new FolderImportOptionsSourceFactory(EnumSettingDirs.SystemDefault),
            new FolderImportOptionsSourceFactory(EnumSettingDirs.DistributedDefault),

            new CompiledInImportOptionsSourceFactory()
        };

        public static ImportOptionsSource Build(AbstractImportFormat importFormat)
        {
            ImportOptionsSource result = null;
            // A folder factory returns null when its file is missing, so the loop moves on to the
            // next one. A read error in a file that does exist throws and ends the search without
            // falling back.
            foreach (var factory in _DefaultFactories)
            {
                result = factory.CreateImportOptionsSource(importFormat);
                if (result != null)
                {
                    break;
                }
            }

            return result;
        }

        #region Implementation of IImportOptionsSourceFactory

        public ImportOptionsSource CreateImportOptionsSource(AbstractImportFormat importFormat)
        {
            return Build(importFormat);
        }

        #endregion

        public override string ToString()
        {
            return "HierarchicDefaultImportOptionsSourceFactory";
        }
    }
}
