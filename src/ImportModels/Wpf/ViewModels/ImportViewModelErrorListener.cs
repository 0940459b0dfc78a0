/*
 * Implements the format detection, settings, reservation and strategy callbacks in one class. Each
 * problem it receives is logged to the DataImport logger and collected into public lists that a
 * view model can read after an import. Nothing but Reset clears these lists, so they build up
 * across imports until Reset is called. When an import description succeeds, it appends an upload
 * log entry to the inspection plan given to the constructor. That entry is marked as an error if
 * the data or Qdb log went above Warning. Import errors and failures to write log entries are
 * recorded and not rethrown, and the import is told to ignore the failed description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportLogging.Models;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels.Strategies;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Wpf.ViewModels
{
    public class ImportViewModelErrorListener : IFormatDetectionErrorHandler, IImportSettingsErrorHandler, IInputReservationErrorHandler, IImportStrategy
    {
        #region Fields
        public readonly List<IInputSource> DetectionErrorSources = new List<IInputSource>();
        public readonly List<IInputSource> UnknownFormatSources = new List<IInputSource>();
        public readonly List<IInputSource> IncompleteSources = new List<IInputSource>();
        public readonly List<SealedInputGroup> ControleFileErrorImports = new List<SealedInputGroup>();
        public readonly List<SealedInputGroup> BadSettingsVersion = new List<SealedInputGroup>();
        public readonly List<GroupAndLocation> UnreadableSettings = new List<GroupAndLocation>();
        public readonly List<SealedInputGroup> UnavailableSettings = new List<SealedInputGroup>();
        public readonly List<IInputSource> ReservationErrorSources = new List<IInputSource>();
        public readonly List<SealedInputGroup> FailedLogWriteGroups = new List<SealedInputGroup>();
        public readonly List<AbortedImport> AbortedImports = new List<AbortedImport>();
        public bool HasInternalError;

        /// <summary>
        /// The inspection plan that receives the upload log entries in FinishedImportDescription.
        /// The constructor rejects null, so this is never null.
        /// </summary>
        private readonly AbstractInspectionPlanModel _ImportTarget;

        #endregion

        #region Constructors
        public ImportViewModelErrorListener(AbstractInspectionPlanModel importTarget)
        {
            if (importTarget == null)
                throw new ArgumentNullException("importTarget");
            _ImportTarget = importTarget;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Clears all ten lists and the internal-error flag so the listener can collect the next
        /// import run from a clean state.
        /// </summary>
        public void Reset()
        {
            DetectionErrorSources.Clear();
            UnknownFormatSources.Clear();
            IncompleteSources.Clear();
            ControleFileErrorImports.Clear();
            BadSettingsVersion.Clear();
            UnreadableSettings.Clear();
            UnavailableSettings.Clear();
            ReservationErrorSources.Clear();
            AbortedImports.Clear();
            FailedLogWriteGroups.Clear();
            HasInternalError = false;
        }

        /// <summary>
        /// Implemented explicitly because IInputReservationErrorHandler also declares FlushErrors.
        /// Both versions do nothing, since each error goes straight into a list as it arrives.
        /// </summary>
        void IFormatDetectionErrorHandler.FlushErrors()
        {
            // no op
        }

        public void HandleFormatDetectionError(IInputSource detectionErrorSource, string message, Exception ex = null)
        {
            _Log.Error($"Failed to detect import format of input source {detectionErrorSource.GetSourceFullName()}", ex);
            DetectionErrorSources.Add(detectionErrorSource);
        }

        public void HandleUnknownFormatSource(IInputSource unknownFormatSource)
        {
            _Log.Error($"Import format of input source {unknownFormatSource.GetSourceFullName()} is unknown");
            UnknownFormatSources.Add(unknownFormatSource);
        }

        /// <summary>
        /// Reports every source as complete, whatever its state.
        /// </summary>
        public bool IsImportIncomplete(IInputSource incompleteSource)
        {
            return false;
        }

        public void HandleIncompleteImport(IInputSource incompleteSource)
        {
            _Log.Error($"Input source {incompleteSource.GetSourceFullName()} cannot be imported because it is incomplete");
            IncompleteSources.Add(incompleteSource);
        }

        public void HandleUnavailableImport(IInputSource unavailableSource)
        {
            _Log.Error($"Input source {unavailableSource.GetSourceFullName()} cannot be imported because it is unavailable");
            // Unavailable sources go into the reservation error list, not a list of their own.
            ReservationErrorSources.Add(unavailableSource);
        }

        public void HandleUnboundControlFile(ControlFileDescriptorState controlFile)
        {
            _Log.Error($"Control file {controlFile.Descriptor} cannot be imported because the control file is not bound to any import group");
            // Records the control file and each of its additional data sources as incomplete. For
            // example, a control file with two additional data entries adds three sources.
            IncompleteSources.Add(controlFile.Descriptor.ControlFile);
            IncompleteSources.AddRange(controlFile.Descriptor.AdditionalData.Select(dataDescr => dataDescr.AdditionalDataSource));
        }

        public void HandleInvalidControlFiles(SealedInputGroup inputGroup, List<ControlFileDescriptorState> problemControlFiles)
        {
            // have we found a control file that cannot be read?
            ControlFileDescriptorState faultyFile = null;
            // Picks one control file to log. An unreadable file always replaces the current pick.
            // A file with an error replaces it only when the current pick has no error. For
            // example, A (readable, with error) then B (unreadable, no error) gives B, and a later
            // C with an error would replace B.
            foreach (var controlFile in problemControlFiles)
            {
                if (!controlFile.IsReadable)
                    faultyFile = controlFile;

                if (controlFile.HasError)
                {
                    if (faultyFile == null || !faultyFile.HasError)
                        faultyFile = controlFile;
                }
            }

            // check if we have found an unreadable control file
            if (faultyFile != null && !faultyFile.IsReadable)
                _Log.Info($"ImportGroup {inputGroup} will not yet be imported because the control file {faultyFile.Descriptor.ControlFile.GetSourceFullName()} cannot be read yet", faultyFile.ReadabilityError);
            else if (faultyFile != null && faultyFile.IsReadable)
                _Log.Error($"ImportGroup {inputGroup} will not be imported because the control file {faultyFile.Descriptor.ControlFile.GetSourceFullName()} is not valid", faultyFile.Error);

            // The group is recorded whatever was picked, even when no file was picked and nothing
            // was logged. An unreadable pick is logged only at Info level.
            ControleFileErrorImports.Add(inputGroup);
        }

        public void FlushImportSettingsVerifications()
        {
            // no op
        }

        public void HandleImportSettingsUnreadableError(SealedInputGroup affectedInputGroup, string message, IImportSettingsLocation location, Exception ex = null)
        {
            _Log.Error($"Failed to read import settings for import group {affectedInputGroup}", ex);
            // The location is kept with the group. It may be null here, because GroupAndLocation
            // checks only the group.
            UnreadableSettings.Add(new GroupAndLocation(affectedInputGroup, location));
        }

        public void HandleImportSettingsUnavailable(SealedInputGroup affectedInputGroup, string message)
        {
            _Log.Error($"Import settings are not available for import group {affectedInputGroup}");
            UnavailableSettings.Add(affectedInputGroup);
        }

        public void HandleReservationError(IEnumerable<IInputSource> group, IInputSource failedInputSource, string message, Exception ex = null)
        {
            _Log.Error($"Failed to reserve import group {group.ListInputFiles("; ")}", ex);
            // Records every source in the group, not only failedInputSource.
            ReservationErrorSources.AddRange(group);
        }

        void IInputReservationErrorHandler.FlushErrors()
        {
            // no op
        }

        public void FinishedImportDescription(ImportState state, ImportResultFlags flags)
        {
            // ignore non-successful imports here
            if ((flags & ImportResultFlags.Success) == 0)
                return;

            // Any exception from reading the logs or appending the entry is caught and logged, and
            // the group goes into FailedLogWriteGroups, so a failed log write never reaches the
            // import.
            try
            {
                // flag the import as failed if either the data or qdb log errored
                if (state.LogInfo.ImportLogs.TryGetValue(ImportLogType.Data, out ImportLog dataImportLog)
                        && dataImportLog.LogState > LogState.Warning
                    || state.LogInfo.ImportLogs.TryGetValue(ImportLogType.Qdb, out ImportLog qdbImportLog)
                        && qdbImportLog.LogState > LogState.Warning)
                {
                    // Only an error log state (above Warning) counts as an error. Either log failing marks
                    // the whole entry as an error before it is appended.
                    state.LogInfo.Status = UploadFileEntryState.Error;
                }

                // The entry source joins a fixed manual marker with the upload log save version.
                // The helper gets 250 unchanged, along with the state's log info, which may
                // already have been set to Error above.
                var importLogSource = $"[MANUAL] Planner-{UploadLog.SaveVersion}";
                UploadLogfileHelper.AppendEntryToInspectionPlan(_ImportTarget, importLogSource, 250, state.LogInfo);
            }
            catch (Exception ex)
            {
                _Log.Error($"Failed to write import log entry for import state {Environment.NewLine}{state}", ex);
                FailedLogWriteGroups.Add(state.ImportDescription.InputGroup);
            }
        }

        /// <summary>
        /// Each import error is logged and recorded with the exception message as its reason. The
        /// answer is IgnoreDescription rather than Abort.
        /// </summary>
        public ImportErrorResumeInstruction DecideImportErrorContinuation(ImportState state, Exception ex)
        {
            _Log.Error($"Failed to write import state {Environment.NewLine}{state}", ex);
            AbortedImports.Add(new AbortedImport(state.ImportDescription, ex.Message));
            return ImportErrorResumeInstruction.IgnoreDescription;
        }

        public ImportValidationResult ValidateImportStep(ImportState state)
        {
            return ImportValidationResult.Resume;
        }

        public void FinishedImport(bool aborted = false)
        {
        }

        #endregion

        #region Logging
        private static readonly ILog _Log = LogManager.GetLogger("DataImport");
        #endregion
    }

    /// <summary>
    /// Pairs an import description that failed with the reason text shown for it.
    /// </summary>
    public class AbortedImport
    {
        #region Properties
        public ImportDescription ImportDescription { get; private set; }

        public string Reason { get; private set; }
        #endregion

        #region Constructors
        public AbortedImport(ImportDescription importDescription, string reason)
        {
            ImportDescription = importDescription;
            Reason = reason;
        }
        #endregion

        #region Methods
        public override string ToString()
        {
            // Lists the group's input files with "; " as the separator. Without a reason only that
            // line is shown. Otherwise the reason follows after a CRLF line break.
            return string.IsNullOrEmpty(Reason)
                ? $"Error reading '{ImportDescription.InputGroup.InputSources.ListInputFiles("; ")}'"
                : $"Error reading '{ImportDescription.InputGroup.InputSources.ListInputFiles("; ")}'\r\n{Reason}";
        }
        #endregion
    }

    /// <summary>
    /// Pairs an input group with the settings location that could not be read. The group is
    /// required, but the location may be null.
    /// </summary>
    public class GroupAndLocation
    {
        public readonly SealedInputGroup Group;
        public readonly IImportSettingsLocation SettingsLocation;

        public GroupAndLocation(SealedInputGroup group, IImportSettingsLocation settingsLocation)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            Group = group;
            SettingsLocation = settingsLocation;
        }
    }
}
