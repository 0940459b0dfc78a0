using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.QdbImage;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportLogging.Models
{
	/// <summary>
	/// This class contains information for QDB import that need to be logged in import logging
	/// </summary>
	public class UploadLogInformation
	{
		#region Fields

		private PathInformation _LogDomain;
		private PathInformation _ImportSourcePath;

		#endregion

		#region Constructors

		public UploadLogInformation()
		{
			// UploadTime starts as the local time at construction; callers may overwrite it with
			// the archive time.
			UploadTime = DateTime.Now;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets and sets archive time of current file
		/// </summary>
		public DateTime UploadTime { get; set; }

		/// <summary>
		/// Gets and sets full path to the csv file that describes the format of the source file
		/// </summary>
		public string ParserOptionsPath { get; set; }

		/// <summary>
		/// Gets and sets invariant full path of csv file that describes the format of the source file
		/// </summary>
		public string ParserOptionsPathInvariant { get; set; }

		/// <summary>
		/// Gets the import logs for each type.
		/// </summary>
		public InsertionOrderedDictionary<ImportLogType, ImportLog> ImportLogs { get; private set; } = new InsertionOrderedDictionary<ImportLogType, ImportLog>();

		/// <summary>
		/// Gets and sets the names of the source files.
		/// </summary>
		public IEnumerable<string> SourceFilenames { get; set; }

		/// <summary>
		/// Accepted log domain
		/// </summary>
		public PathInformation LogDomain
		{
			get
			{
				// Falls back to ImportPath while no domain is set, so this getter never returns
				// null.
				return _LogDomain != null ? _LogDomain : this.ImportPath;
			}
			set
			{
				_LogDomain = value;
			}
		}

		/// <summary>
		/// target pathinformation
		/// </summary>
		public PathInformation ImportPath
		{
			get
			{
				// While unset, every call returns a new PathInformation, so changes made to the
				// returned object are not kept.
				return _ImportSourcePath != null ? _ImportSourcePath : new PathInformation();
			}
			set
			{
				_ImportSourcePath = value;
			}
		}

		/// <summary>
		/// Gets and sets the import Description
		/// </summary>
		public ImportDescription ImportDescription { get; set; }

		/// <summary>
		/// Total number of imported parts
		/// </summary>
		public int TotalPartCount { get; set; }

		/// <summary>
		/// Total number of imported characteristics
		/// </summary>
		public int TotalCharacteristicCount { get; set; }

		/// <summary>
		/// The number of created parts
		/// </summary>
		public int PartCreationCount { get; set; }

		/// <summary>
		/// The number of updated parts
		/// </summary>
		public int PartUpdateCount { get; set; }

		/// <summary>
		/// The number of created characteristics
		/// </summary>
		public int CharacteristicCreationCount { get; set; }

		/// <summary>
		/// The number of updated characteristics
		/// </summary>
		public int CharacteristicUpdateCount { get; set; }

		/// <summary>
		/// Sum of all added or updated measurements
		/// </summary>
		public int AddedMeasurementCount { get; set; }

		/// <summary>
		/// Sum of all added or updated measurement values
		/// </summary>
		public int AddedMeasurementValueCount { get; set; }

		/// <summary>
		/// Sum of all updated measurements
		/// </summary>
		public int UpdatedMeasurementCount { get; set; }

		/// <summary>
		/// Sum of all updated measurement values
		/// </summary>
		public int UpdatedMeasurementValueCount { get; set; }

		/// <summary>
		/// Number of raw data for inspection plan
		/// </summary>
		public int InspectionPlanRawDataCount { get; set; }

		/// <summary>
		/// Number of raw data for measurements
		/// </summary>
		public int MeasurementRawDataCount { get; set; }

		/// <summary>
		/// Number of raw data for measurement values
		/// </summary>
		public int MeasurementValueRawDataCount { get; set; }

		/// <summary>
		/// The status of the uploaded file.
		/// </summary>
		public UploadFileEntryState Status { get; set; }

		/// <summary>
		/// The last error that was thrown during the upload.
		/// </summary>
		public Exception LastError { get; set; }

		#endregion

		#region Public

		/// <summary>
		/// Update inspection plan statistics for current file
		/// </summary>
		/// <param name="model">Merging inspection plan model </param>
		public void UpdateInspectionPlanStatistics(MergingInspectionPlanModel model)
		{
			// Counts every part and characteristic in the overlay model, not only the changed
			// ones, and adds them to the totals from earlier files.
			TotalPartCount += model.OverlayModel.EnumerateDescendants(PathInformation.Root).Where(entity => entity.IsPart()).Count();
			TotalCharacteristicCount += model.OverlayModel.EnumerateDescendants(PathInformation.Root).Where(entity => entity.IsCharacteristic()).Count();

			// Every entity that is not a part is counted as a characteristic.
			foreach (var simpleInspectionPlanEntity in model.GetItemsToAdd(EnumerationMode.Recursive))
			{
				if (simpleInspectionPlanEntity.Type == InspectionPlanEntity.Part)
				{
					PartCreationCount++;
				}
				else
				{
					CharacteristicCreationCount++;
				}
			}

			foreach (var inspectionPlanEntity in model.GetItemsToUpdate(EnumerationMode.Recursive))
			{
				if (inspectionPlanEntity.Type == InspectionPlanEntity.Part)
				{
					PartUpdateCount++;
				}
				else
				{
					CharacteristicUpdateCount++;
				}
			}
		}

		/// <summary>
		/// Update LogDomain for current file
		/// </summary>
		/// <param name="model">Merging inspection plan model</param>
		public void UpdateLogDomain(MergingInspectionPlanModel model)
		{
			var paths = new List<PathInformation>(model.OverlayModel.EnumerateDescendants(PathInformation.Root, EnumerationMode.RecursiveIncludingRoot).Select(i => i.Path));
			// An overlay model with no entities leaves the log domain unchanged.
			if (paths.Count <= 0) return;

			var inspectionPlanPath = model.OverlayModel.EnumerateDescendants(PathInformation.Root, EnumerationMode.RecursiveIncludingRoot).Select(i => i.Path).FindCommonParentPart();
			// Reads the field rather than LogDomain, so the ImportPath fallback never takes part
			// in the merge. After several files the domain is the common parent of all their plan
			// paths.
			_LogDomain = (_LogDomain != null) ? new[] { inspectionPlanPath, _LogDomain }.FindCommonParent() : inspectionPlanPath;
		}

		/// <summary>
		/// Update measurement statistics for current file
		/// </summary>
		/// <param name="provider">The image converter</param>
		public void UpdateMeasurementStatistics(ImageProvider provider)
		{
			// Adds this provider's counts to the totals from earlier files rather than replacing
			// them.
			AddedMeasurementCount += provider.Statistics.AddedMeasurementCount;
			AddedMeasurementValueCount += provider.Statistics.AddedValueCount;
			UpdatedMeasurementCount += provider.Statistics.UpdatedMeasurementCount;
			UpdatedMeasurementValueCount += provider.Statistics.UpdatedValueCount;
		}

		/// <summary>
		/// Returns whether or not there are info notifications available
		/// </summary>
		public bool HasInfo() => HasLevelMessage(LogState.Info);

		/// <summary>
		/// Returns whether or not there are warnings available
		/// </summary>
		public bool HasWarning() => HasLevelMessage(LogState.Warning);

		/// <summary>
		/// Returns whether or not there are errors available
		/// </summary>
		public bool HasError() => HasLevelMessage(LogState.Error);
		
		/// <summary>
		/// Returns whether or not there are warnings of specific level available
		/// </summary>
		/// <param name="state">Log level</param>
		public bool HasLevelMessage(LogState state)
		{
			// The >= comparison depends on the numeric order of LogState. An entry at a higher
			// level also satisfies a query for a lower one.
			return ImportLogs.Select(l => l.Value).Any(log => log.LogEntries.Any(entry => entry.State >= state));
		}

		#endregion
	}
}
