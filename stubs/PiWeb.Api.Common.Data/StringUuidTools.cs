// Stand-in for the maker's data-service API (Zenlelio.WELVIREL.PiWeb.Api.Common.Data): the "measurement|characteristic" Uuid pair of raw data on values.
namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Data {
	using System;

	public static class StringUuidTools {
		public static string CreateStringUuidPair(Guid measurementUuid, Guid characteristicUuid) => measurementUuid + "|" + characteristicUuid;

		public static (Guid MeasurementUuid, Guid CharacteristicUuid) SplitStringUuidPair(this string pair) {
			var parts = pair.Split('|');
			if (parts.Length != 2) throw new FormatException($"'{pair}' is not a pair of Uuids.");
			return (new Guid(parts[0]), new Guid(parts[1]));
		}
	}
}
