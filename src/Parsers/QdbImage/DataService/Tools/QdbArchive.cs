// Layout of a QDB image file (.qdb): a zip archive with UTF-8 JSON entries, all optional (a
// missing entry reads as empty):
//   Configuration.json     the attribute definitions (a Configuration: PartAttributes,
//                          CharacteristicAttributes, MeasurementAttributes, ValueAttributes,
//                          CatalogAttributes; a definition with "Catalog" is a catalog attribute)
//   Catalogs.json          array of Catalog
//   Parts.json             array of InspectionPlanPart
//   Characteristics.json   array of InspectionPlanCharacteristic
//   Measurements/*.json    arrays of DataMeasurement, one import batch per entry, read in name order
//   RawData.json           array of RawDataInformation (Target, Key, FileName, MimeType, ...);
//                          the content of the i-th file (counting from 0) is the entry RawData/<i>
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.Rest;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.QdbImage.DataService.Tools
{
	/// <summary>
	/// Reads the configuration, catalogs, inspection plan, measurements and raw data of a QDB image
	/// file (layout above).
	/// </summary>
	public static class QdbArchive
	{
		private static readonly JsonSerializer _Serializer = JsonSerializer.Create(new JsonSerializerSettings
		{
			Converters = { new AttributeDefinitionConverter() }
		});

		public static Configuration LoadConfiguration(string fileName)
		{
			using (var archive = ZipFile.OpenRead(fileName))
			{
				return ReadEntry<Configuration>(archive, "Configuration.json") ?? new Configuration();
			}
		}

		public static CatalogCollection LoadCatalogues(string fileName)
		{
			using (var archive = ZipFile.OpenRead(fileName))
			{
				return new CatalogCollection(ReadEntry<Catalog[]>(archive, "Catalogs.json") ?? new Catalog[0]);
			}
		}

		/// <summary>
		/// Returns the parts and characteristics, or null if the load was cancelled.
		/// </summary>
		public static global::DataService.Rest.InspectionPlanCollection LoadInspectionPlans(string fileName, CancelEventArgs e, INotifier notifier)
		{
			using (var archive = ZipFile.OpenRead(fileName))
			{
				notifier?.Message("Loading parts");
				var parts = ReadEntry<InspectionPlanPart[]>(archive, "Parts.json") ?? new InspectionPlanPart[0];
				if (e?.Cancel == true)
				{
					return null;
				}

				notifier?.Message("Loading characteristics");
				var characteristics = ReadEntry<InspectionPlanCharacteristic[]>(archive, "Characteristics.json") ?? new InspectionPlanCharacteristic[0];
				if (e?.Cancel == true)
				{
					return null;
				}

				return new global::DataService.Rest.InspectionPlanCollection(parts.Concat<InspectionPlanBase>(characteristics));
			}
		}

		/// <summary>
		/// Yields the measurement batches one by one; stops when the load is cancelled.
		/// </summary>
		public static IEnumerable<DataMeasurement[]> LoadMeasurements(string fileName, CancelEventArgs e, INotifier notifier)
		{
			using (var archive = ZipFile.OpenRead(fileName))
			{
				var entries = archive.Entries
					.Where(entry => entry.FullName.StartsWith("Measurements/", StringComparison.Ordinal) && entry.FullName.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
					.OrderBy(entry => entry.FullName, StringComparer.Ordinal)
					.ToList();

				for (var i = 0; i < entries.Count && e?.Cancel != true; i++)
				{
					notifier?.Message($"Loading measurements ({i + 1}/{entries.Count})");
					yield return Read<DataMeasurement[]>(entries[i]) ?? new DataMeasurement[0];
				}
			}
		}

		/// <summary>
		/// Yields the raw data files attached to the given kinds of targets; stops when the load is
		/// cancelled.
		/// </summary>
		public static IEnumerable<RawData> LoadRawData(string fileName, RawDataTargetTypes targetTypes, CancelEventArgs e)
		{
			using (var archive = ZipFile.OpenRead(fileName))
			{
				var infos = ReadEntry<RawDataInformation[]>(archive, "RawData.json") ?? new RawDataInformation[0];
				for (var i = 0; i < infos.Length && e?.Cancel != true; i++)
				{
					var info = infos[i];
					if (info?.Target == null || (GetTargetType(info.Target.Entity) & targetTypes) == 0)
					{
						continue;
					}

					var entry = archive.GetEntry("RawData/" + i);
					if (entry == null)
					{
						continue;
					}

					using (var stream = entry.Open())
					using (var content = new MemoryStream())
					{
						stream.CopyTo(content);
						yield return new RawData(info, content.ToArray());
					}
				}
			}
		}

		private static RawDataTargetTypes GetTargetType(RawDataEntity entity)
		{
			switch (entity)
			{
				case RawDataEntity.Part:
					return RawDataTargetTypes.Part;
				case RawDataEntity.Characteristic:
					return RawDataTargetTypes.Characteristic;
				case RawDataEntity.Measurement:
					return RawDataTargetTypes.Measurement;
				default:
					return RawDataTargetTypes.Value;
			}
		}

		private static T ReadEntry<T>(ZipArchive archive, string entryName) where T : class
		{
			var entry = archive.GetEntry(entryName);
			return entry == null ? null : Read<T>(entry);
		}

		private static T Read<T>(ZipArchiveEntry entry) where T : class
		{
			using (var reader = new JsonTextReader(new StreamReader(entry.Open(), Encoding.UTF8)))
			{
				return _Serializer.Deserialize<T>(reader);
			}
		}

		/// <summary>
		/// Reads an attribute definition as catalog attribute definition when it names a catalog.
		/// </summary>
		private class AttributeDefinitionConverter : JsonConverter
		{
			public override bool CanWrite => false;

			public override bool CanConvert(Type objectType) => objectType == typeof(AbstractAttributeDefinition);

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				if (reader.TokenType == JsonToken.Null)
				{
					return null;
				}

				var definitionObject = JObject.Load(reader);
				AbstractAttributeDefinition definition = definitionObject["Catalog"] != null ? new CatalogAttributeDefinition() : (AbstractAttributeDefinition)new AttributeDefinition();
				serializer.Populate(definitionObject.CreateReader(), definition);
				return definition;
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				throw new NotSupportedException();
			}
		}
	}
}
