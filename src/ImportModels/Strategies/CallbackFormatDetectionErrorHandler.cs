/*
 * Implements the format detection error handler by forwarding each call to a settable delegate, so
 * a caller can react to detection problems without writing a class. Every handler method checks
 * its delegate for null and does nothing when none is assigned. IsImportIncomplete, the one method
 * with a result, returns false when no check delegate is set. The delegates are ordinary
 * read-write properties read at call time, so replacing one takes effect on the next call.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Strategies
{
    public class CallbackFormatDetectionErrorHandler : IFormatDetectionErrorHandler
    {
        #region Properties
        public Action FlushErrorsEvent { get; set; }

        public Action<IInputSource, string, Exception> FormatDetectionError { get; set; }

        public Action<IInputSource> UnknownFormatSource { get; set; }

        /// <summary>
        /// When this is left unset, every source is reported as complete.
        /// </summary>
        public Func<IInputSource, bool> CheckImportIncomplete { get; set; }

        public Action<IInputSource> IncompleteImport { get; set; }

        public Action<IInputSource> UnavailableImport { get; set; }

        public Action<ControlFileDescriptorState> UnboundControlFile { get; set; }

        public Action<SealedInputGroup, List<ControlFileDescriptorState>> InvalidControlFiles { get; set; }
        #endregion

        #region Methods
        public void FlushErrors()
        {
            if (FlushErrorsEvent != null)
                FlushErrorsEvent();
        }

        /// <summary>
        /// ex defaults to null, and that null is passed on to the delegate as it is.
        /// </summary>
        public void HandleFormatDetectionError(IInputSource detectionErrorSource, string message, Exception ex = null)
        {
            if (FormatDetectionError != null)
                FormatDetectionError(detectionErrorSource, message, ex);
        }

        public void HandleUnknownFormatSource(IInputSource unknownFormatSource)
        {
            if (UnknownFormatSource != null)
                UnknownFormatSource(unknownFormatSource);
        }

        public bool IsImportIncomplete(IInputSource incompleteSource)
        {
            // The short-circuit && keeps a null delegate from being invoked: with no delegate the
            // result is false, and with one it is whatever the delegate returns.
            return CheckImportIncomplete != null && CheckImportIncomplete(incompleteSource);
        }

        public void HandleIncompleteImport(IInputSource incompleteSource)
        {
            if (IncompleteImport != null)
                IncompleteImport(incompleteSource);
        }

        public void HandleUnavailableImport(IInputSource unavailableSource)
        {
            if (UnavailableImport != null)
                UnavailableImport(unavailableSource);
        }

        public void HandleUnboundControlFile(ControlFileDescriptorState controlFile)
        {
            if (UnboundControlFile != null)
                UnboundControlFile(controlFile);
        }

        /// <summary>
        /// The group and the list of problem control files are passed through as they are, without
        /// being copied.
        /// </summary>
        public void HandleInvalidControlFiles(SealedInputGroup inputGroup, List<ControlFileDescriptorState> problemControlFiles)
        {
            if (InvalidControlFiles != null)
                InvalidControlFiles(inputGroup, problemControlFiles);
        }
        #endregion
    }
}
