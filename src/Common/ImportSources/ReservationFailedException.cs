using System;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources
{
    /// <summary>
    /// Exception thrown when an input source can not be reserved.
    /// </summary>
    public class ReservationFailedException : ApplicationException
    {
        /// <summary>
        /// Gets the source the failed to reserve.
        /// </summary>
        public IInputSource InputSource { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReservationFailedException"/> class.
        /// </summary>
        /// <param name="inputSource">
        /// The source that could not be reserved.
        /// </param>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="exception">
        /// The exception.
        /// </param>
        public ReservationFailedException(IInputSource inputSource, string message, Exception exception)
            : base(message, exception)
        {
            // Kept so callers can tell which source failed without parsing the message.
            InputSource = inputSource;
        }
    }
}
