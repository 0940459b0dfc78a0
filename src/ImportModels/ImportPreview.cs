/*
 * Holds the results of an import preview: a merged inspection plan, measurements, unmeasured
 * paths, paths of interest, upload logs, and two flags. The preview owns its inspection plan, so
 * replacing it disposes the old plan and Dispose disposes the current one. The constructor rejects
 * nulls, while the property setters substitute empty defaults for null. Static factories build
 * empty previews, either valid or flagged invalid.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportLogging.Models;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels
{
    public class ImportPreview : IDisposable
    {
        private List<DataMeasurement> _Measurements;
        private List<PathInformation> _UnmeasuredPaths;
        private List<PathInformation> _PathsOfInterest;
        private MergingInspectionPlanModel _InspectionPlan;

        public ImportPreview(MergingInspectionPlanModel inspectionPlan,
                             List<DataMeasurement> measurements,
                             List<PathInformation> unmeasuredPaths,
                             List<PathInformation> pathsOfInterest,
                             IEnumerable<UploadLogInformation> uploadLogs)
        {
            if (inspectionPlan == null) { throw new ArgumentNullException("inspectionPlan"); }
            if (measurements == null) { throw new ArgumentNullException("measurements"); }
            if (unmeasuredPaths == null) { throw new ArgumentNullException("unmeasuredPaths"); }
            if (pathsOfInterest == null) { throw new ArgumentNullException("pathsOfInterest"); }
            if (uploadLogs == null) { throw new ArgumentNullException("uploadLogs"); }

            InspectionPlan = inspectionPlan;
            Measurements = measurements;
            UnmeasuredPaths = unmeasuredPaths;
            PathsOfInterest = pathsOfInterest;
            UploadLogs = uploadLogs;
        }

        public MergingInspectionPlanModel InspectionPlan
        {
            get { return _InspectionPlan; }
            set
            {
                // The previous plan is disposed before being replaced. The constructor's first
                // assignment finds null here and skips the call.
                _InspectionPlan?.Dispose();
                // A null plan becomes an empty plan over an offline model with a null database
                // factory, wrapped in two MergingInspectionPlanModel layers.
                _InspectionPlan = value ?? new MergingInspectionPlanModel(new MergingInspectionPlanModel(new OfflineInspectionPlanModel(new NullQualityDatabaseFactory()), null, null, null));
            }
        }

        public bool MayHaveMeasurementsNotInPreview { get; set; }
        public bool PreviewInvalid { get; set; }

        public List<DataMeasurement> Measurements
        {
            get { return _Measurements; }
            set { _Measurements = value ?? new List<DataMeasurement>(); }
        }

        public List<PathInformation> UnmeasuredPaths
        {
            get { return _UnmeasuredPaths; }
            set { _UnmeasuredPaths = value ?? new List<PathInformation>(); }
        }

        public List<PathInformation> PathsOfInterest
        {
            get { return _PathsOfInterest; }
            set { _PathsOfInterest = value ?? new List<PathInformation>(); }
        }

        /// <summary>
        /// Reading returns the internal list itself, typed as IEnumerable.
        /// </summary>
        public IEnumerable<UploadLogInformation> UploadLogs
        {
            get { return _UploadLogs; }
            // Assignment appends to the existing logs rather than replacing them. Setting the logs
            // twice keeps both batches, and a null value makes AddRange throw.
            set { _UploadLogs.AddRange(value); }
        }

        private readonly List<UploadLogInformation> _UploadLogs = new List<UploadLogInformation>();

        public static ImportPreview CreateEmptyPreview()
        {
            return CreateEmptyPreviewInternal(true);
        }

        public static ImportPreview CreateEmptyInvalidPreview()
        {
            return CreateEmptyPreviewInternal(false);
        }

        /// <summary>
        /// isValid is negated into PreviewInvalid: CreateEmptyPreview passes true and gets
        /// PreviewInvalid false, CreateEmptyInvalidPreview passes false and gets true. Both report
        /// no hidden measurements.
        /// </summary>
        private static ImportPreview CreateEmptyPreviewInternal(bool isValid)
        {
            return new ImportPreview(new MergingInspectionPlanModel(new OfflineInspectionPlanModel(new NullQualityDatabaseFactory())),
                                     new List<DataMeasurement>(),
                                     new List<PathInformation>(),
                                     new List<PathInformation>(),
                                     new List<UploadLogInformation>()) { MayHaveMeasurementsNotInPreview = false, PreviewInvalid = !isValid };
        }

        /// <summary>
        /// Only the inspection plan holds something to release, and the lists are left as they are.
        /// </summary>
        public void Dispose()
        {
            InspectionPlan.Dispose();
        }
    }
}
