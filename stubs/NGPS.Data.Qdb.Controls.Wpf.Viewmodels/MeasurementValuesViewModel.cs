// Stand-in for the maker's NGPS library (Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels): the table of measured values of a preview (view model of a host window).
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels {
	public class MeasurementValuesViewModel : ViewModelBase, IDisposable {
		public MeasurementValuesViewModel(MergingInspectionPlanModel model, StaticSettingsService settingsService, List<DataMeasurement> measurements, ILoginRequestHandler loginRequestHandler) {
			Model = model;
			SettingsService = settingsService;
			Measurements = measurements?.ToList() ?? new List<DataMeasurement>();
		}

		public MergingInspectionPlanModel Model { get; }
		public StaticSettingsService SettingsService { get; }
		public List<DataMeasurement> Measurements { get; }

		public void Dispose() {
			Cleanup();
		}
	}
}
