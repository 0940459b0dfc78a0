// Stand-in for the maker's report engine (Zenlelio.WELVIREL.PiWeb.Report.ServiceIntegration): the engine is not rebuilt; a loaded report has an empty inspection plan.
using System;
using System.IO;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.PiWeb.Report.ServiceIntegration {
	/// <summary>The inspection plan a report works on.</summary>
	public class ReportInspectionPlanService {
		public ReportInspectionPlanService(AbstractInspectionPlanModel inspectionPlanModel) {
			InspectionPlanModel = inspectionPlanModel;
		}

		public AbstractInspectionPlanModel InspectionPlanModel { get; }
	}

	/// <summary>A loaded report file. Without the report engine its content is not read: the inspection plan is empty.</summary>
	public class Report : IDisposable {
		private Report(string fileName, ReportInspectionPlanService inspectionPlanService) {
			FileName = fileName;
			InspectionPlanService = inspectionPlanService;
		}

		public string FileName { get; }
		public ReportInspectionPlanService InspectionPlanService { get; }

		public static Report LoadFrom(ReportContext context, string fileName, INotifier notifier, bool readOnly, bool loadData) {
			if (!File.Exists(fileName))
				throw new FileNotFoundException("The report file does not exist.", fileName);
			var model = new OfflineInspectionPlanModel(context.QualityDatabaseFactory);
			return new Report(fileName, new ReportInspectionPlanService(model));
		}

		public void Dispose() { }
	}
}
