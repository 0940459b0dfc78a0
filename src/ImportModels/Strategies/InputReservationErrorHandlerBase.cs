/*
 * Reservation error handler that discards every reported error and has nothing to flush.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Strategies
{
    public class InputReservationErrorHandlerBase : IInputReservationErrorHandler
    {
        #region Methods
        /// <summary>
        /// The group, the failed source, the message and the exception are all ignored.
        /// </summary>
        public void HandleReservationError(IEnumerable<IInputSource> group, IInputSource failedInputSource, string message, Exception ex = null)
        {
            // no op
        }

        public void FlushErrors()
        {
            // no op
        }
        #endregion
    }
}
