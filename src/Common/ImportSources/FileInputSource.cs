using System;
using System.IO;
using System.Security;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Logging;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources
{
    /// <summary>
    ///     Input source backed by a file on a file system.
    /// </summary>
    public class FileInputSource : AbstractInputSource
    {
        #region Data
        /// <summary>
        /// Exclusive lock stream, which holds the read access to the file.
        /// </summary>
        private Stream _FileLock;

        /// <summary>
        /// Count of locks held on the file (Distinct files can lock the same input source, e.g. if a source references dragged folders).
        /// </summary>
        private uint _LockCount;
        #endregion

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="FileInputSource"/> class.
        /// </summary>
        /// <param name="fileName">
        /// Filename of the source.
        /// </param>
        /// <exception cref="T:System.ArgumentException">
        /// path is a zero-length string, contains only white space, or contains one or more of the invalid characters defined in <see
        ///  cref="F:System.IO.Path.InvalidPathChars" />. <para>-or-</para> <para><paramref name="path" /> exceeded the system-defined maximum length.</para>
        /// </exception>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="fileName" /> is null.</exception>
        /// <exception cref="T:System.NotSupportedException">
        /// The operating system is Windows CE, which does not have current directory functionality. This error is handled internally.
        /// <para><see cref="M:System.IO.Path.GetFullPath(System.String)" /> was unable to obtain the information required to create the fully qualified path.</para>
        /// </exception>
        /// <exception cref="T:System.Security.SecurityException">The caller does not have the required permissions.</exception>
        /// <exception cref="T:System.IO.PathTooLongException"><paramref name="path" /> exceeds system-defined maximum length.</exception>
        public FileInputSource(string fileName, bool copyFile = true) : base(Path.GetFullPath(fileName))
        {
            // Only records the choice. Nothing is copied until the first reservation finds that
            // the file is remote.
            CopyFileIfRemote = copyFile;
        }
        #endregion

        #region public Properties

        /// <summary>
        /// Gets a value indicating whether a temporary local copy of the remote file exists.
        /// </summary>
        public bool TempLocalFileExists
        {
            get
            {
                // Both conditions must hold: a leftover TempFileName is ignored once copying is
                // disabled.
                return CopyFileIfRemote && File.Exists(TempFileName);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the file is copied to local disk first.
        /// </summary>
        public bool CopyFileIfRemote
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the name of the temporary local copy of a remote file.
        /// </summary>
        public string TempFileName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether this is a remote file.
        /// </summary>
        public bool IsRemoteFile
        {
            get
            {
                bool isRemoteFile = false;
                try
                {
                    // DriveInfo takes the root of the path. A UNC path has no drive letter and
                    // throws ArgumentException, which is treated as remote below.
                    var driveInfo = new DriveInfo(GetSourceFullName());
                    if (driveInfo.DriveType == DriveType.Network)
                    {
                        // Mapped network drives count as remote as well as UNC paths.
                        isRemoteFile = true;
                    }
                }
                catch (ArgumentException)
                {
                    isRemoteFile = true;
                }

                return isRemoteFile;
            }
        }

        #endregion
        
        #region implemented interface IInputSource

        /// <summary>
        /// Returns the volume of the input source
        /// </summary>
        /// <returns>
        /// The volume of the input source
        /// </returns>
        public override IInputVolume GetVolume()
        {
            // All file sources share one volume instance.
            return FileInputVolume.GetInstance();
        }

        /// <summary>
        ///     Gets the last write time of the source.
        /// </summary>
        /// <returns>the last write time of the source</returns>    
        public override DateTime GetSourceLastWriteTime()
        {
            // If the file does not exist, this returns a fixed placeholder time rather than
            // throwing, so a missing file is not detected here.
            return File.GetLastWriteTime(FullName);
        }

        /// <summary>
        ///     Gets the creation time of the source.
        /// </summary>
        /// <returns>the creation time of the source</returns>        
        public override DateTime GetSourceCreationTime()
        {
            return File.GetCreationTime(FullName);
        }

        /// <summary>
        /// Creates a <see cref="System.IO.FileStream"/>.
        /// </summary>
        /// <returns>
        /// The file stream
        /// </returns>
        /// <exception cref="T:System.ArgumentException">
        /// The path is a zero-length string, contains only white space, or contains one or more invalid characters as
        /// defined by InvalidPathChars.
        /// </exception>
        /// <exception cref="T:System.NotSupportedException">
        /// <paramref name="path" /> refers to a non-file device, such as "con:", "com1:", "lpt1:", etc. in an NTFS environment.
        /// </exception>
        /// <exception cref="T:System.IO.FileNotFoundException">
        /// The file cannot be found, such as when mode is FileMode.Truncate or FileMode.Open, and the file specified by <paramref name="path" />
        /// does not exist. The file must already exist in these modes.
        /// </exception>
        /// <exception cref="T:System.IO.IOException">
        /// An I/O error occurred while opening the file.
        /// </exception>
        /// <exception cref="T:System.Security.SecurityException">
        /// The caller does not have the required permission.
        /// </exception>
        /// <exception cref="T:System.UnauthorizedAccessException">
        /// Access is denied to the file.
        /// </exception>
        public override Stream GetInputAsStream()
        {
            // Reads come from the local copy while it exists. FileShare.Read lets other readers
            // open the file while the reservation's stream is held, but blocks writers.
            return new FileStream(TempLocalFileExists ? TempFileName : FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
        /// <summary>
        /// Returns the content of the source as a byte array.
        /// </summary>
        /// <returns>the content of the source as a byte array</returns>
        /// <exception cref="T:System.ArgumentException">The path is a zero-length string, contains only white space, or contains one or more invalid characters as
        ///             defined by InvalidPathChars.</exception>
        /// <exception cref="T:System.IO.FileNotFoundException">The file cannot be found, such as when mode is FileMode.Truncate or FileMode.Open, and the file specified by <paramref name="path" />
        /// does not exist. The file must already exist in these modes.</exception>
        /// <exception cref="T:System.IO.IOException">An I/O error occurred while opening the file.</exception>
        /// <exception cref="T:System.Security.SecurityException">The caller does not have the required permission.</exception>
        /// <exception cref="T:System.UnauthorizedAccessException">Access is denied to the file.</exception>
        public override byte[] GetInputAsByteArray()
        {
            using (var stream = GetInputAsStream())
            {
                // The stream is disposed even if the conversion throws.
                return  StreamHelper.StreamToArray(stream);
            }
        }

        /// <summary>
        /// Reserves the source for exclusive write.
        /// </summary>
        /// <returns>A reservation object for this source.</returns>
        /// <exception cref="ReservationFailedException">Thrown if the reservation fails.</exception>
        public override Reservation ReserveSource()
        {
            // Each call gives its own reservation, but all of them share the source's lock count
            // and lock stream.
            return new CountingImportSourceReservation(this);
        }

        /// <summary>
        /// Check's if this file exist.
        /// </summary>
        /// <returns>True if the file exist, otherwise false.</returns>
        public override bool Exists()
        {
            // Checks the original path, not the temporary copy.
            return File.Exists(GetSourceFullName());
        }

        #endregion

        #region Nested type: CountingImportSourceReservation
        #region Static Data
        /// <summary>
        /// The maximum size of a remote file to copy
        /// </summary>
        private const int MaxFileSizeInByte = 50000000;
        #endregion

        private class CountingImportSourceReservation : Reservation
        {
            #region Data

            private FileInputSource _InputSource;

            #endregion

            #region Construction and Destruction

            public CountingImportSourceReservation(FileInputSource inputSource)
            {
                if (inputSource == null)
                {
                    throw new ArgumentNullException("inputSource");
                }

                _InputSource = inputSource;

                try
                {
                    // Only the first reservation opens the file. Nested reservations only raise
                    // the count, which keeps a single open stream per source.
                    if (_InputSource._LockCount == 0)
                    {
                        _Log.TraceFormat("Try to lock file input source \"{0}\"", _InputSource.GetSourceFullName());
                        if (_InputSource.CopyFileIfRemote && _InputSource.IsRemoteFile)
                        {
                            // The copy must exist before the lock stream opens, because
                            // GetInputAsStream picks the temp file when it exists.
                            CopyInputSourceToTempFolder();
                        }
                        // The open stream is the lock. It stays open until the last reservation is
                        // released.
                        _InputSource._FileLock = _InputSource.GetInputAsStream();
                        _Log.TraceFormat("Locked input source \"{0}\"", _InputSource.GetSourceFullName());
                    }

                    // The count rises only after the open succeeded; a throw above leaves it
                    // unchanged.
                    _InputSource._LockCount++;

                }
                catch (ArgumentException ex)
                {
                    // All of these failures become a ReservationFailedException through
                    // HandleFailedLock. Any other exception type passes through unchanged.
                    HandleFailedLock(ex);
                }
                catch (NotSupportedException ex)
                {
                    HandleFailedLock(ex);
                }
                catch (FileNotFoundException ex)
                {
                    HandleFailedLock(ex);
                }
                catch (IOException ex)
                {
                    // IOException also covers FileNotFoundException, so the more specific catch
                    // has to come first.
                    HandleFailedLock(ex);
                }
                catch (SecurityException ex)
                {
                    HandleFailedLock(ex);
                }
                catch (UnauthorizedAccessException ex)
                {
                    HandleFailedLock(ex);
                }
            }

            /// <summary>
            /// Copy remote file to the temp folder.
            /// </summary>
            private void CopyInputSourceToTempFolder()
            {
                var fi = new FileInfo(_InputSource.GetSourceFullName());
                // This throws NotSupportedException, which the constructor turns into a failed
                // reservation.
                if (fi.Length > MaxFileSizeInByte)
                {
                    _Log.Warn("File size of remote input source \"" + _InputSource.GetSourceFullName() + "\" is too big to copy to local temp folder.");
                    throw new NotSupportedException();
                }

                try
                {
                    // Example: "\\srv\in\run1.txt" becomes "%TEMP%\run1_<32 hex digits>.txt". The
                    // GUID keeps parallel copies of equally named files apart.
                    _InputSource.TempFileName = Path.Combine(Path.GetTempPath(), _InputSource.GetSourceBaseName() + "_" + Guid.NewGuid().ToString("n") + _InputSource.GetSourceExtension());
                    File.Copy(_InputSource.GetSourceFullName(), _InputSource.TempFileName, true);
                    _Log.Debug("A temporary file copy of the input source \"" + _InputSource.GetSourceFullName() + "\" is now used for the import: \"" + _InputSource.TempFileName + "\".");
                }
                catch (Exception ex)
                {
                    _Log.Info("Failed to copy input source \"" + _InputSource.GetSourceFullName() + "\" to local temp folder.", ex);
                    _InputSource.TempFileName = null;
                }
            }

            private void HandleFailedLock(Exception ex)
            {
                string message = string.Format("Failed to lock input source \"{0}\"", _InputSource.GetSourceFullName());
                _Log.Debug(message, ex);
                // The original exception is kept as the inner exception.
                throw new ReservationFailedException(_InputSource, message, ex);
            }

            #endregion

            #region Overrides of Reservation

            protected override void Dispose(bool disposing)
            {
                // Only the release of the last reservation closes the shared stream.
                if (_InputSource._LockCount == 1 && _InputSource._FileLock != null)
                {
                    _InputSource._FileLock.Dispose();
                    _InputSource._FileLock = null;

                    _Log.TraceFormat("Released lock of input source \"{0}\"", _InputSource.GetSourceFullName());
                }

                if (_InputSource._LockCount > 0)
                {
                    // The count never drops below zero; an extra release is logged instead of
                    // decrementing.
                    _InputSource._LockCount--;
                }
                else
                {
                    _Log.Warn(string.Format("Release of input source \"{0}\" but lock count is already 0", _InputSource.GetSourceFullName()));
                }

                // The temp copy is deleted only once no reservation remains and the lock stream is
                // closed, so the delete is not blocked by the file's own stream.
                if (_InputSource._LockCount == 0 && _InputSource.TempLocalFileExists)
                {
                    try
                    {
                        File.Delete(_InputSource.TempFileName);
                        _Log.Debug("Deleted temporary file copy \"" + _InputSource.TempFileName + "\" of the input source \"" + _InputSource.GetSourceFullName() + "\".");
                    }
                    catch (Exception ex)
                    {
                        _Log.Info("Failed to delete temporary file copy \"" + _InputSource.TempFileName + "\" of the input source \"" + _InputSource.GetSourceFullName() + "\".", ex);
                    }
                }

                // Clearing the reference makes a second Dispose on this reservation throw
                // NullReferenceException.
                _InputSource = null;
            }
            #endregion
        }
        #endregion

        #region Log

        private static readonly ILog _Log = LogManager.GetLogger("FileInputSource");

        #endregion
    }
}
