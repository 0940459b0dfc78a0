using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources
{
    /// <summary>
    /// Exception thrown if a group of sources can not be reserved
    /// </summary>
    public class SourceGroupReservationFailedException : ReservationFailedException
    {
        /// <summary>
        /// The source failed to lock.
        /// </summary>
        public IInputSource SourceFailedToLock { get; private set; }
        
        /// <summary>
        /// All sources in the reservation.
        /// </summary>
        public IEnumerable<IInputSource> SourceGroup { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SourceGroupReservationFailedException"/> class.
        /// </summary>
        /// <param name="sourceFailedToLock">The source failed to lock.</param>
        /// <param name="sourceGroup">The source group.</param>
        /// <param name="message">The message.</param>
        /// <param name="ex">The internal exception.</param>
        public SourceGroupReservationFailedException(IInputSource sourceFailedToLock, IEnumerable<IInputSource> sourceGroup, string message, Exception ex) 
            : base(sourceFailedToLock, message, ex)
        {
            // The same source is also stored as InputSource by the base class.
            SourceFailedToLock = sourceFailedToLock;
            // The group is kept by reference, not copied.
            SourceGroup = sourceGroup;
        }
    }
}
