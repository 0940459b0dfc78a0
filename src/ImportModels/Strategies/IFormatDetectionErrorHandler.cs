using System;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Strategies
{
   public interface IFormatDetectionErrorHandler
   {
      /// <summary>
      /// Tell user about cumulated errors in terms of GUI-specific operations maybe.
      /// </summary>
      void FlushErrors();

      /// <summary>
      /// Mark currently processed source as un-ignorable error because an exception occurred.
      /// </summary>
      /// <param name="detectionErrorSource"></param>
      /// <param name="ex"></param>
      void HandleFormatDetectionError(IInputSource detectionErrorSource, string message, Exception ex = null);

      /// <summary>
      /// Mark currently processed source as un-ignorable error because the input file was of an unknown format.
      /// </summary>
      /// <param name="unknownFormatSource"></param>
      void HandleUnknownFormatSource(IInputSource unknownFormatSource);

      /// <summary>
      /// Check if the given source is incomplete.
      /// </summary>
      /// <param name="incompleteSource"></param>
      /// <returns></returns>
      bool IsImportIncomplete(IInputSource incompleteSource);

      /// <summary>
      /// Mark currently processed source as un-ignorable error because a file is incomplete
      /// </summary>
      /// <param name="incompleteSource"></param>
      void HandleIncompleteImport(IInputSource incompleteSource);

      /// <summary>
      /// Mark currently processed source as un-ignorable error because its content is unavailable
      /// </summary>
      /// <param name="unavailableSource"></param>
      void HandleUnavailableImport(IInputSource unavailableSource);

      /// <summary>
      /// Reports a control file that is not bound to any input.
      /// </summary>
      void HandleUnboundControlFile(ControlFileDescriptorState controlFile);

      /// <summary>
      /// Reports the control files of one sealed input group that were found invalid.
      /// </summary>
      void HandleInvalidControlFiles(SealedInputGroup inputGroup, System.Collections.Generic.List<ControlFileDescriptorState> problemControlFiles);
   }
}
