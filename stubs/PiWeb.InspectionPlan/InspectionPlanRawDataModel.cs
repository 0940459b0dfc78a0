// Stand-in for the maker's inspection-plan library (Zenlelio.WELVIREL.PiWeb.InspectionPlan): the raw data (files) of a model's entities on its server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan {
	public class InspectionPlanRawDataModel {
		private readonly ServerAccess _Server;

		internal InspectionPlanRawDataModel(ServerAccess server) {
			_Server = server;
		}

		/// <summary>The raw data of the target with the file name, or null. fetch is accepted for the callers; every call asks the server.</summary>
		public Task<RawDataInformation> GetRawDataInfoAsync(RawDataTargetEntity target, string fileName, bool fetch = true) {
			return Task.Run(() => _Server.Run(database =>
				database.RawDataServiceRest.ListRawData(target.Entity, new[] { target.Uuid }).Result
					.FirstOrDefault(info => string.Equals(info.FileName, fileName, StringComparison.OrdinalIgnoreCase))));
		}

		public Task<Api.RawDataService.Rest.RawData> GetRawDataAsync(RawDataInformation information) {
			return Task.Run(() => _Server.Run(database =>
				new Api.RawDataService.Rest.RawData(information, database.RawDataServiceRest.GetRawData(information.Target, information.Key).Result)));
		}

		/// <summary>Replaces the raw data whose key the target holds, creates all others.</summary>
		public Task WriteRawDataAsync(IEnumerable<Api.RawDataService.Rest.RawData> rawData) {
			var items = rawData.ToList();
			return Task.Run(() => _Server.Run(database => {
				foreach (var item in items) {
					if (item.KeySpecified && item.Key >= 0 && database.RawDataServiceRest.ListRawData(item.Target.Entity, new[] { item.Target.Uuid }).Result.Any(info => info.Key == item.Key))
						database.RawDataServiceRest.UpdateRawData(item).Wait();
					else
						database.RawDataServiceRest.CreateRawData(item).Wait();
				}
			}));
		}

		public Task DeleteRawDataAsync(RawDataInformation information) {
			return Task.Run(() => _Server.Run(database => database.RawDataServiceRest.DeleteRawData(information.Target, information.Key).Wait()));
		}
	}
}
