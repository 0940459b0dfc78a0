/*
 * Implements the format detection error handler with handlers that do nothing. It suits callers
 * that need a handler but ignore detection problems. The class is not abstract, so it can be used
 * directly.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Strategies
{
    public class FormatDetectionErrorHandlerBase : IFormatDetectionErrorHandler
    {
        #region Methods
        public void FlushErrors()
        {
            //no op
        }

        public void HandleFormatDetectionError(IInputSource detectionErrorSource, string message, Exception ex = null)
        {
            //no op
        }

        public void HandleUnknownFormatSource(IInputSource unknownFormatSource)
        {
            //no op
        }

        /// <summary>
        /// Answering false reports every source as complete, whatever its state.
        /// </summary>
        public bool IsImportIncomplete(IInputSource incompleteSource)
        {
            return false;
        }

        public void HandleIncompleteImport(IInputSource incompleteSource)
        {
            //no op
        }

        public void HandleUnavailableImport(IInputSource unavailableSource)
        {
            //no op
        }

        public void HandleUnboundControlFile(ControlFileDescriptorState controlFile)
        {
            //no op
        }

        /// <summary>
        /// The group and the problem control files are ignored, so invalid control files leave no
        /// trace here.
        /// </summary>
        public void HandleInvalidControlFiles(SealedInputGroup inputGroup, List<ControlFileDescriptorState> problemControlFiles)
        {
            //no op
        }
        #endregion
    }
}
