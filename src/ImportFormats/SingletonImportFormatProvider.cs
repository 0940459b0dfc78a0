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
        private static T _ImportFormat;

        /// <summary>
        /// Gets the singleton instance of the import format. On first time
        /// the singleton instance will be created.
        /// </summary>
        public AbstractImportFormat GetFormat()
        {
            // The static field exists once per closed generic type, so each T keeps one
            // instance shared by every provider object for that T.
            var result = _ImportFormat;

            // CreateFormat runs only while no instance is stored. After that, the stored instance
            // is always returned; of two threads that create one at the same time, the first
            // stored wins (the format register is built by concurrent first readers).
            if( null == result )
            {
                System.Threading.Interlocked.CompareExchange( ref _ImportFormat, CreateFormat(), null );
                result = _ImportFormat;
            }

            return result;
        }
    }
}
