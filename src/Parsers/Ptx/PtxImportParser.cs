/*
 * Imports a single report file as inspection plan data. DoImport loads the report through the
 * given ReportContext and copies every inspection plan entry, from the root down, into a new
 * DataImage with the context's target path prefixed. It then adds the model's configuration and
 * catalogs and refreshes GUIDs. A flag makes the import one-shot, and Restart clears it so the
 * file is read again.
 */
using Zenlelio.WELVIREL.NGPS;
using System;
using System.ComponentModel;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Report.ServiceIntegration;
using Zenlelio.WELVIREL.Qdb.Import.Common.GuidHandling;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Ptx
{
	public class PtxImportParser : AbstractImportParser
	{
		/// <summary>
		/// Required; the constructor throws ArgumentNullException when it is null.
		/// </summary>
		private readonly ReportContext _ReportContext;

		/// <summary>
		/// Set by DoImport after a full import; while it is true, DoImport returns DataImage.Empty.
		/// </summary>
		private bool _ImportFinished = false;

		public PtxImportParser(IInputSource inputSource, ReportContext reportContext)
			: base(new ReadOnlyList<IInputSource>(inputSource))
		{
			_ReportContext = reportContext ?? throw new ArgumentNullException(nameof(reportContext));
		}

		private AbstractInspectionPlanModel ReadInspectionPlanModelFromReportFile(string filename)
		{
			// The report is disposed when the using block ends, and only its inspection plan model
			// is returned.
			using (var report = Report.LoadFrom(_ReportContext, filename, null, true, false))
			{
				return report.InspectionPlanService.InspectionPlanModel;
			}
		}

		public override void Restart()
		{
			base.Restart();
			_ImportFinished = false;
		}

		protected override DataImage DoImport(IImportContext context, ImportRequestHints requestHints, ImportLog importLog, CancelEventArgs e = null, INotifier notifier = null)
		{
			if (_ImportFinished)
			{
				return DataImage.Empty;
			}

			// The constructor wraps exactly one source, so index 0 is always the file passed in.
			var inspectionPlanModel = ReadInspectionPlanModelFromReportFile(_InputSources[0].GetSourceFullName());
			var dataImage = new DataImage();
			
			foreach (var ip in inspectionPlanModel.EnumerateDescendants(PathInformation.Root, EnumerationMode.SelfAndDescendants, false, false).Select(i => i.ToInspectionPlanBase()))
			{
				ip.Path = context.GetTargetPath() + ip.Path;
				dataImage.InspectionPlan.Add(ip, null);
			}

			dataImage.Configuration = inspectionPlanModel.Configuration;
			dataImage.Catalogs = inspectionPlanModel.Catalogs;

			GuidSubstitution.RefreshInspectionPlanGuids(dataImage, null);
			GuidSubstitution.RefreshMeasurementGuids(dataImage, null);

			_ImportFinished = true;
			return dataImage;
		}
	}
}
