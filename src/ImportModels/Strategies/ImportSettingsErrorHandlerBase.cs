/*
 * Settings error handler that ignores every reported problem, but still requires a settings
 * location when an unreadable-settings error is reported.
 */
using System;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Strategies
{
    public class ImportSettingsErrorHandlerBase : IImportSettingsErrorHandler
    {
        #region Methods
        public void HandleImportSettingsUnreadableError(SealedInputGroup affectedInputGroup, string message, IImportSettingsLocation location, Exception ex = null)
        {
            // The location is checked even though nothing else happens, so a null location throws
            // ArgumentNullException here.
            if (location == null)
                throw new ArgumentNullException("location");

            // no op
        }

        public void HandleImportSettingsUnavailable(SealedInputGroup affectedInputGroup, string message)
        {
            //no op
        }

        public void FlushImportSettingsVerifications()
        {
            //no op
        }
        #endregion
    }
}
