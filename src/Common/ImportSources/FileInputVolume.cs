namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources
{
    /// <summary>
    ///     Input volume representing the file system.
    /// </summary>
    public class FileInputVolume : IInputVolume
    {
        #region Data

        /// <summary>
        /// Singleton instance of <see cref="FileInputVolume"/>.
        /// </summary>
        private static FileInputVolume _Instance;

        #endregion

        #region Construction

        /// <summary>
        /// Prevents a default instance of the <see cref="FileInputVolume"/> class from being created.
        /// </summary>
        private FileInputVolume()
        {
        }

        /// <summary>
        /// Returns instance of <see cref="FileInputVolume"/> class.
        /// </summary>
        /// <returns>
        /// The instance of <see cref="FileInputVolume"/>.
        /// </returns>
        public static FileInputVolume GetInstance()
        {
            // Lazily creates the shared instance on first use.
            return _Instance ?? (_Instance = new FileInputVolume());
        }

        #endregion

        #region implemented interface IInputVolume

        /// <summary>
        /// Returns an input source for the given path.
        /// </summary>
        /// <param name="path">
        ///     File path of the source to create. If the path is a
        ///     directory, then no source will be created.
        /// </param>
        /// <returns>
        /// An <see cref="IInputSource"/> for the given path.
        /// </returns>
        public IInputSource GetSourceFor(string path)
        {
            // A relative path is resolved against the current directory when the source is
            // created.
            return new FileInputSource(path);
        }

        #endregion
    }
}
