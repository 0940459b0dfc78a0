// Stand-in for the maker's database image library (Zenlelio.WELVIREL.PiWeb.QdbImage): writes measurements and catalogue entries of an import into the server.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.PiWeb.QdbImage {
	/// <summary>Counts of a RestoreMeasurements call.</summary>
	public class ImageStatistics {
		public int AddedMeasurementCount { get; set; }
		public int AddedValueCount { get; set; }
		public int UpdatedMeasurementCount { get; set; }
		public int UpdatedValueCount { get; set; }
	}

	public class ImageProvider {
		private readonly IInternalDataServiceRestClient _DataServiceRest;
		private readonly Notifier _Notifier;

		public ImageProvider(IQualityDatabaseFactory qualityDatabaseFactory, DatabaseConnection connection, IInternalDataServiceRestClient dataServiceRest, IRawDataServiceRestClient rawDataServiceRest, Notifier notifier) {
			_DataServiceRest = dataServiceRest ?? throw new ArgumentNullException(nameof(dataServiceRest));
			_Notifier = notifier;
		}

		public ImageStatistics Statistics { get; } = new ImageStatistics();

		/// <summary>
		/// Writes the measurements of the parts of the model. Characteristics are found by path (below root) in the model.
		/// With keys to merge by, a measurement whose values of these attributes equal those of a stored measurement
		/// of the part extends it: its attributes are set (those to concatenate are appended with their separator) and
		/// its values are written as overwrite says. measurementGuidMap receives, per imported Uuid, the stored Uuid.
		/// </summary>
		public void RestoreMeasurements(WritableInspectionPlanModel model, IEnumerable<DataMeasurement> measurements, Api.DataService.Rest.Configuration configuration, CatalogCollection catalogs,
			PathInformation root, IReadOnlyCollection<ushort> keysToMergeBy, OverwriteExistingValues overwrite, Dictionary<ushort, string> attributesToConcat, CancelEventArgs e,
			object filter, Dictionary<Guid, Guid> measurementGuidMap, string sourceName, Action<DataMeasurement> prepareMeasurement, bool skipValuesOfUnknownCharacteristics) {
			root = root ?? PathInformation.Root;
			var keys = keysToMergeBy?.ToList() ?? new List<ushort>();
			var storedByPart = new Dictionary<Guid, List<DataMeasurement>>();

			foreach (var measurement in measurements) {
				if (e != null && e.Cancel)
					break;
				prepareMeasurement?.Invoke(measurement);

				var part = model[measurement.PartUuid];
				if (part == null || !part.IsPart())
					continue;
				var values = ResolveCharacteristics(model, root, measurement, skipValuesOfUnknownCharacteristics);

				DataMeasurement stored = null;
				if (keys.Count > 0) {
					if (!storedByPart.TryGetValue(part.Uuid, out var storedMeasurements))
						storedByPart[part.Uuid] = storedMeasurements = _DataServiceRest.GetMeasurementValues(part.Path).Result.ToList();
					stored = storedMeasurements.FirstOrDefault(s => keys.All(k => string.Equals(s.GetAttributeValue(k) ?? "", measurement.GetAttributeValue(k) ?? "", StringComparison.Ordinal)));
				}

				if (stored == null) {
					var uuid = measurement.Uuid == Guid.Empty ? Guid.NewGuid() : measurement.Uuid;
					var created = new DataMeasurement { Uuid = uuid, PartUuid = part.Uuid, Attributes = measurement.Attributes, Characteristics = values.ToArray() };
					_DataServiceRest.CreateMeasurementValues(new[] { created }).Wait();
					if (keys.Count > 0)
						storedByPart[part.Uuid].Add(created);
					Statistics.AddedMeasurementCount++;
					Statistics.AddedValueCount += values.Count;
					if (measurementGuidMap != null)
						measurementGuidMap[measurement.Uuid] = uuid;
				} else {
					Extend(stored, measurement, values, overwrite, attributesToConcat);
					_DataServiceRest.UpdateMeasurementValues(new[] { stored }).Wait();
					Statistics.UpdatedMeasurementCount++;
					if (measurementGuidMap != null)
						measurementGuidMap[measurement.Uuid] = stored.Uuid;
				}
				_Notifier?.SendMessage(string.Format(CultureInfo.CurrentCulture, "{0}: {1} measurements written", sourceName, Statistics.AddedMeasurementCount + Statistics.UpdatedMeasurementCount));
			}
		}

		/// <summary>The values of the measurement with the Uuids and paths of the model's characteristics.</summary>
		private static List<DataCharacteristic> ResolveCharacteristics(WritableInspectionPlanModel model, PathInformation root, DataMeasurement measurement, bool skipUnknown) {
			var result = new List<DataCharacteristic>();
			foreach (var value in measurement.Characteristics ?? new DataCharacteristic[0]) {
				var characteristic = (value.Path == null ? null : model[PathInformation.Combine(root, value.Path)]) ?? model[value.Uuid];
				if (characteristic == null || !characteristic.IsCharacteristic()) {
					if (skipUnknown)
						continue;
					result.Add(value);
					continue;
				}
				result.Add(new DataCharacteristic { Uuid = characteristic.Uuid, Path = characteristic.Path, Value = value.Value });
			}
			return result;
		}

		private void Extend(DataMeasurement stored, DataMeasurement measurement, List<DataCharacteristic> values, OverwriteExistingValues overwrite, Dictionary<ushort, string> attributesToConcat) {
			foreach (var attribute in measurement.Attributes) {
				var old = stored.GetAttributeValue(attribute.Key);
				if (attributesToConcat != null && attributesToConcat.TryGetValue(attribute.Key, out var separator) && !string.IsNullOrEmpty(old) && !string.IsNullOrEmpty(attribute.Value))
					stored.SetAttribute(attribute.Key, old + separator + attribute.Value);
				else
					stored.SetAttribute(new Attribute(attribute.Key, attribute.RawValue));
			}

			var isNewer = IsNewer(measurement, stored);
			var storedValues = (stored.Characteristics ?? new DataCharacteristic[0]).ToList();
			foreach (var value in values) {
				var index = storedValues.FindIndex(s => s.Uuid == value.Uuid);
				if (index < 0) {
					storedValues.Add(value);
					Statistics.AddedValueCount++;
					continue;
				}
				if (overwrite == OverwriteExistingValues.Never || overwrite == OverwriteExistingValues.UpdateIfNewer && isNewer) {
					storedValues[index] = value;
					Statistics.UpdatedValueCount++;
				}
			}
			stored.Characteristics = storedValues.ToArray();
		}

		private static bool IsNewer(DataMeasurement measurement, DataMeasurement stored) {
			var time = measurement.GetAttribute(AttributeIndex.Date);
			var storedTime = stored.GetAttribute(AttributeIndex.Date);
			if (time == null || !time.TryGetRawValue(out DateTime newTime))
				return false;
			return storedTime == null || !storedTime.TryGetRawValue(out DateTime oldTime) || newTime > oldTime;
		}

		/// <summary>Writes the entries of the import's catalogues that the model's catalogues (and so its server) lack.</summary>
		public static void UpdateCatalogueValues(WritableInspectionPlanModel model, CatalogCollection catalogs) {
			if (catalogs == null)
				return;
			var changed = new List<Catalog>();
			foreach (var catalog in catalogs) {
				var target = model.Catalogs[catalog.Uuid];
				if (target == null)
					continue;
				var newEntries = catalog.CatalogEntries.Where(entry => target[entry.Key] == null).ToList();
				if (newEntries.Count == 0)
					continue;
				changed.Add(new Catalog {
					Uuid = target.Uuid,
					Name = target.Name,
					ValidAttributes = target.ValidAttributes,
					CatalogEntries = target.CatalogEntries.Concat(newEntries).ToArray()
				});
			}
			model.WriteCatalogs(changed);
		}
	}
}
