/*
 * Error sink for a failed reservation of a group of input sources, with FlushErrors as a separate
 * call.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Strategies
{
   public interface IInputReservationErrorHandler
   {
      /// <summary>
      /// ex defaults to null, so a failure can be reported with a message only.
      /// </summary>
      void HandleReservationError(
            IEnumerable<IInputSource> group,
            IInputSource failedInputSource,
            string message,
            Exception ex = null);

   void FlushErrors();
   }
}
