// Stand-in for the maker's inspection-plan library (Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData): building raw-data entries.
using System;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData {
	public static class RawDataHelper {
		/// <summary>The content with the description of the raw data it replaces or creates.</summary>
		public static Api.RawDataService.Rest.RawData CreateRawDataEntry(byte[] data, RawDataInformation information) {
			return new Api.RawDataService.Rest.RawData(information, data);
		}

		/// <summary>The target Uuid of raw data on a measured value.</summary>
		public static string CreateRawDataEntityValueUuid(Guid measurementUuid, Guid characteristicUuid) {
			return StringUuidTools.CreateStringUuidPair(measurementUuid, characteristicUuid);
		}
	}
}
