using System;
using System.IO;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources
{
    /// <summary>
    ///     Virtual input source backed by a byte array in memory.
    /// </summary>
    public class MemoryInputSource : AbstractInputSource
    {
        #region Data

        /// <summary>
        /// Memory buffer containing the source.
        /// </summary>
        private readonly byte[] _MemoryBuffer;

        /// <summary>
        /// Virtual last modified time.
        /// </summary>
        private readonly DateTime _VirtualLastModified;

        /// <summary>
        /// Virtual creation time.
        /// </summary>
        private readonly DateTime _VirtualCreated;

        /// <summary>
        /// Input volume, this source belongs to.
        /// </summary>
        private readonly VirtualInputVolume<MemoryInputSource> _Volume;

        #endregion

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryInputSource"/> class.
        /// </summary>
        /// <param name="fullName">
        /// The name of the source.
        /// </param>
        /// <param name="memoryBuffer">
        /// The memory buffer with the source context.
        /// </param>
        /// <param name="virtualLastModified">
        /// The virtual last modified time. Defaults to current time.
        /// </param>
        /// <param name="virtualCreated">
        /// The virtual creation date. Defaults to current time.
        /// </param>
        /// <param name="volume">
        /// The input volume the source belongs to.
        /// </param>
        public MemoryInputSource(string fullName, byte[] memoryBuffer, DateTime? virtualLastModified = null, DateTime? virtualCreated = null, VirtualInputVolume<MemoryInputSource> volume = null) : base(fullName)
        {
            // The buffer is kept by reference, so changes to the caller's array are visible
            // through both read methods.
            _MemoryBuffer = memoryBuffer;
            // Unset times default to the construction moment, so two sources made at different
            // times differ even with equal content.
            _VirtualLastModified = virtualLastModified.HasValue ? virtualLastModified.Value : DateTime.Now;
            _VirtualCreated = virtualCreated.HasValue ? virtualCreated.Value : DateTime.Now;
            // Without a given volume, each source gets a private volume of its own.
            _Volume = volume ?? new VirtualInputVolume<MemoryInputSource>();
            // AddSource requires GetVolume to return this same volume, so _Volume must be assigned
            // before this call. A duplicate full name in a shared volume makes the constructor
            // throw.
            _Volume.AddSource(this);
        }
        #endregion

        #region implemented interface IInputSource

        /// <summary>
        /// Returns the volume of the input source
        /// </summary>
        /// <returns>
        /// the volume of the input source
        /// </returns>
        public override IInputVolume GetVolume()
        {
            return _Volume;
        }

        /// <summary>
        /// Gets the last write time of the source.
        /// </summary>
        /// <returns>
        /// the last write time of the source
        /// </returns>
        public override DateTime GetSourceLastWriteTime()
        {
            return _VirtualLastModified;
        }

        /// <summary>
        /// Gets the creation time of the source.
        /// </summary>
        /// <returns>
        /// the creation time of the source
        /// </returns>
        public override DateTime GetSourceCreationTime()
        {
            return _VirtualCreated;
        }

        /// <summary>
        /// Returns the content of the source as a stream.
        /// </summary>
        /// <returns>
        /// the content of the source as a stream
        /// </returns>
        public override Stream GetInputAsStream()
        {
            // Each call gives a new, independent stream over the same buffer, and it cannot grow.
            return new MemoryStream(_MemoryBuffer);
        }

        /// <summary>
        /// Returns the content of the source as a byte array.
        /// </summary>
        /// <returns>
        /// the content of the source as a byte array
        /// </returns>
        public override byte[] GetInputAsByteArray()
        {
            // The array itself is returned, not a copy.
            return _MemoryBuffer;
        }

        /// <summary>
        /// Reserving does nothing for memory sources.
        /// </summary>
        /// <returns>
        /// A dummy reservation.
        /// </returns>
        public override Reservation ReserveSource()
        {
            // A plain Reservation holds nothing, so memory sources never fail to reserve.
            return new Reservation();
        }

        /// <summary>
        /// Stub implementation. Always returns true.
        /// </summary>
        /// <returns>True.</returns>
        public override bool Exists()
        {
            return true;
        }

        #endregion
    }
}
