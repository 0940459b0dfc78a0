// Stand-in for the maker's inspection-plan library (Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration.Location): a configuration stored as a raw-data file on the server's root part.
using System;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.ConfigurationLocations;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.StreamConverters;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.Configuration.Location {
	public class RawDataConfigurationLocation : ConfigurationLocation {
		private static readonly RawDataTargetEntity Target = RawDataTargetEntity.CreateForPart(Guid.Empty);
		private readonly ConnectionBasedRawDataServiceRestClientFactory _ClientFactory;

		public RawDataConfigurationLocation(ConnectionBasedRawDataServiceRestClientFactory clientFactory, string fileName, IStreamConverter streamConverter) : base(streamConverter) {
			_ClientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
			FileName = fileName;
		}

		public string FileName { get; }

		protected override byte[] ReadData() {
			using (var database = _ClientFactory.CreateQualityDatabase()) {
				var information = Find(database);
				return information == null ? null : database.RawDataServiceRest.GetRawData(Target, information.Key).Result;
			}
		}

		protected override void WriteData(byte[] data) {
			using (var database = _ClientFactory.CreateQualityDatabase()) {
				var information = Find(database);
				if (information == null)
					database.RawDataServiceRest.CreateRawData(new Api.RawDataService.Rest.RawData(new RawDataInformation(Target, -1) { FileName = FileName, MimeType = "application/json" }, data)).Wait();
				else
					database.RawDataServiceRest.UpdateRawData(new Api.RawDataService.Rest.RawData(information, data)).Wait();
			}
		}

		private RawDataInformation Find(IQualityDatabase database) {
			return database.RawDataServiceRest.ListRawData(Target.Entity, new[] { Target.Uuid }).Result
				.FirstOrDefault(i => string.Equals(i.FileName, FileName, StringComparison.OrdinalIgnoreCase));
		}

		public override string ToString() {
			return FileName;
		}
	}
}
