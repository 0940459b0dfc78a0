using System;
using System.IO;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources
{
    /// <summary>
    ///     Base class for input sources.
    /// </summary>
    public abstract class AbstractInputSource : IInputSource
    {
        #region Data

        /// <summary>
        /// The "Full Name" used to identify this input source.
        /// </summary>
        protected string FullName;

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the volume of the input source
        /// </summary>
        /// <returns>
        /// the volume of the input source
        /// </returns>
        public abstract IInputVolume GetVolume();

        /// <summary>
        /// Gets the last write time of the source.
        /// </summary>
        /// <returns>
        /// the last write time of the source
        /// </returns>
        public abstract DateTime GetSourceLastWriteTime();

        /// <summary>
        /// Gets the creation time of the source.
        /// </summary>
        /// <returns>
        /// the creation time of the source
        /// </returns>
        public abstract DateTime GetSourceCreationTime();

        /// <summary>
        /// Returns the content of the source as a stream.
        /// </summary>
        /// <returns>
        /// the content of the source as a stream
        /// </returns>
        /// <exception cref="System.ArgumentException">
        /// The path is a zero-length string, contains only white space, or contains one or more invalid characters as
        /// defined by InvalidPathChars.
        /// </exception>
        /// <exception cref="System.NotSupportedException">
        /// path refers to a non-file device, such as "con:", "com1:", "lpt1:", etc. in an NTFS environment.
        /// </exception>
        /// <exception cref="System.IO.FileNotFoundException">
        /// The file cannot be found, such as when mode is FileMode.Truncate or FileMode.Open, and the file specified by path
        /// does not exist. The file must already exist in these modes.
        /// </exception>
        /// <exception cref="System.IO.IOException">
        /// An I/O error occurred while opening the file.
        /// </exception>
        /// <exception cref="System.Security.SecurityException">
        /// The caller does not have the required permission.
        /// </exception>
        /// <exception cref="System.UnauthorizedAccessException">
        /// Access is denied to the file.
        /// </exception>
        public abstract Stream GetInputAsStream();

        /// <summary>
        /// Returns the content of the source as a byte array.
        /// </summary>
        /// <returns>
        /// the content of the source as a byte array
        /// </returns>
        /// <exception cref="System.ArgumentException">
        /// The path is a zero-length string, contains only white space, or contains one or more invalid characters as
        /// defined by InvalidPathChars.
        /// </exception>
        /// <exception cref="System.IO.FileNotFoundException">
        /// The file cannot be found, such as when mode is FileMode.Truncate or FileMode.Open, and the file specified by path
        /// does not exist. The file must already exist in these modes.
        /// </exception>
        /// <exception cref="System.IO.IOException">
        /// An I/O error occurred while opening the file.
        /// </exception>
        /// <exception cref="System.Security.SecurityException">
        /// The caller does not have the required permission.
        /// </exception>
        /// <exception cref="System.UnauthorizedAccessException">
        /// Access is denied to the file.
        /// </exception>
        public abstract byte[] GetInputAsByteArray();

        /// <summary>
        /// Reserves the source for exclusive write.
        /// </summary>
        /// <returns>
        /// A reservation object for this source.
        /// </returns>
        /// <exception cref="ReservationFailedException">Thrown if the reservation fails.</exception>
        public abstract Reservation ReserveSource();

        /// <summary>
        /// Check's if this input source exists
        /// </summary>
        /// <returns>true if this source exists.</returns>
        public abstract bool Exists();
        #endregion

        #region Construction and Finalization

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractInputSource"/> class.
        /// </summary>
        /// <param name="fullName">
        ///     The "Full Name" used to identify this input source. The format of the fullname depends upon the
        ///     input volume, which this source wants to join.
        /// </param>
        protected AbstractInputSource(string fullName)
        {
            // The format of the full name is left to the subclass. The path helpers below only
            // make sense if it is a file-system-like path.
            FullName = fullName;
        }

        #endregion

        #region implemented interface IInputSource

        /// <summary>
        /// Returns the path of the source
        /// </summary>
        /// <returns>
        /// the path of the source
        /// </returns>
        public virtual string GetSourceFullName()
        {
            return FullName;
        }

        /// <summary>
        /// Returns the directory containing the source.
        /// </summary>
        /// <returns>
        /// the directory containing the source
        /// </returns>
        /// <exception cref="T:System.ArgumentException">
        /// The path is a zero-length string, contains only white space, or contains one or more of invalid characters as defined by <see cref="F:System.IO.Path.InvalidPathChars"/> in the string.
        /// </exception>
        /// <exception cref="T:System.ArgumentNullException">path is null.</exception>
        /// <exception cref="T:System.Security.SecurityException">The caller does not have the required permissions.</exception>
        /// <exception cref="T:System.IO.PathTooLongException">
        /// The specified path, file name, or both exceed the system-defined maximum length. For example, on Windows-based platforms, paths must be less than 248 characters, and file names must be less than 260 characters.
        /// </exception>
        public virtual string GetSourceDirectory()
        {
            // This returns null for a root path such as "C:\", and throws when the full name is
            // null.
            return Path.GetDirectoryName(FullName);
        }

        /// <summary>
        /// Returns only the name of the source, including the file extension. 
        /// </summary>
        /// <returns>
        /// only the name of the source, including the file extension
        /// </returns>
        /// <exception cref="T:System.ArgumentException">
        /// The path is a zero-length string, contains only white space, or contains one or more of the invalid characters defined in <see cref="F:System.IO.Path.InvalidPathChars"/>.
        /// </exception>
        /// <exception cref="T:System.ArgumentNullException">path is null.</exception>
        /// <exception cref="T:System.Security.SecurityException">The caller does not have the required permissions.</exception>
        /// <exception cref="T:System.IO.PathTooLongException">
        /// The specified path, file name, or both exceed the system-defined maximum length. For example, on Windows-based platforms, paths must be less than 248 characters, and file names must be less than 260 characters.
        /// </exception>
        public virtual string GetSourceName()
        {
            // Example: "C:\data\run1.txt" gives "run1.txt". Filters match extensions against this
            // name.
            return Path.GetFileName(FullName);
        }

        /// <summary>
        /// Returns the extension of the source.
        /// </summary>
        /// <returns>
        /// the extension of the source
        /// </returns>
        public string GetSourceExtension()
        {
            // Example: "C:\data\run1.txt" gives ".txt", with the dot. A name without an extension
            // gives an empty string.
            return Path.GetExtension(FullName);
        }

        /// <summary>
        /// Returns the name of the source without path extension.
        /// </summary>
        /// <returns>
        /// the name of the source without path extension
        /// </returns>
        /// <exception cref="T:System.ArgumentException">
        /// path contains one or more of the invalid characters defined in <see cref="F:System.IO.Path.InvalidPathChars"/>.
        /// </exception>
        /// <exception cref="T:System.ArgumentNullException">path is null.</exception>
        public string GetSourceBaseName()
        {
            // Example: "C:\data\run1.txt" gives "run1". Only the last extension is removed, so
            // "a.tar.gz" gives "a.tar".
            return Path.GetFileNameWithoutExtension(FullName);
        }

        #endregion
    }
}
