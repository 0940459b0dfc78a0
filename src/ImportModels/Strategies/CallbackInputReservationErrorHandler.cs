/*
 * Forwards input reservation errors and flush requests to optional delegates and does nothing for
 * any delegate left null.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Strategies
{
    public class CallbackInputReservationErrorHandler : IInputReservationErrorHandler
    {
        #region Properties
        public Action FlushErrorsEvent { get; set; }

        public Action<IEnumerable<IInputSource>, IInputSource, string, Exception> HandleReservationErrorEvent { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Passes the whole group, the single failing source, the message and the optional
        /// exception to the delegate as they are.
        /// </summary>
        public void HandleReservationError(IEnumerable<IInputSource> group, IInputSource failedInputSource, string message, Exception ex = null)
        {
            if (HandleReservationErrorEvent != null)
                HandleReservationErrorEvent(group, failedInputSource, message, ex);
        }

        public void FlushErrors()
        {
            if (FlushErrorsEvent != null)
                FlushErrorsEvent();
        }

        #endregion
    }
}
