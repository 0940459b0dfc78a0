using System;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Strategies
{
   public interface IImportSettingsErrorHandler
   {
      /// <summary>
      /// Presents the collected settings verification results, analogous to FlushErrors on the
      /// other handlers.
      /// </summary>
      void FlushImportSettingsVerifications();
      /// <summary>
      /// There are two known failure situations:
      /// 1) the file is present but neither readable nor importable due to a lack of permissions
      /// 2) the file is readable but not importable due to a structural problem
      /// This situation constitutes a single item per failed import.
      /// </summary>
      /// <param name="location"></param>
      /// <param name="ex"></param>
      void HandleImportSettingsUnreadableError(
            SealedInputGroup affectedInputGroup,
            string message,
            IImportSettingsLocation location,
            Exception ex = null);

      /// <summary>
      /// Reports that the import settings for an input group could not be found at all, unlike the
      /// unreadable case.
      /// </summary>
      void HandleImportSettingsUnavailable(
            SealedInputGroup affectedInputGroup,
            string message);
   }
}
