namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats
{
    /// <summary>
    /// Many import formats may be implemented as singletons and don't need
    /// any state. While the format should always stay immutable, states are
    /// not required in this case.
    ///
    /// For the initialization case where the import format needs to preload
    /// necessary definitions or initial states, the implementation may just
    /// override the abstract <see cref="CreateFormat"/> method.
    /// </summary>
    public abstract class SingletonImportFormatProvider<T> : IImportFormatProvider
        where T : AbstractImportFormat
    {
        /// <summary>
        /// Creates the import format instance.
        /// This is only visible to all inheriting classes.
        /// </summary>
        protected abstract T CreateFormat();

        /// <summary>
        /// The singleton instance of the import format.
        /// </summary>
        private static T ImportFormat { get; set; }

        private static readonly object _CreateLock = new object();

        /// <summary>
        /// Gets the singleton instance of the import format. On first time
        /// the singleton instance will be created.
        /// </summary>
        public AbstractImportFormat GetFormat()
        {
            // The static property exists once per closed generic type, so each T keeps one
            // instance shared by every provider object for that T.
            // CreateFormat runs only while no instance is stored (once, also when threads ask at the
            // same time). After that, the stored instance is always returned.
            lock( _CreateLock )
            {
                var result = ImportFormat;
                if( null == result )
                {
                    result = CreateFormat();
                    ImportFormat = result;
                }

                return result;
            }
        }
    }
}
