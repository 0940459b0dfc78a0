// Stand-in for the database server (its data service and raw-data service, top-level namespace DataService.Rest): keeps parts,
// characteristics, measurements with values, the configuration, catalogs and raw data in memory, one store per service address.
namespace DataService.Rest {
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Threading.Tasks;
	using DataService.Converters;
	using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
	using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

	/// <summary>
	/// The in-memory server of one service address (see <see cref="Get"/>); it answers both REST clients, as described on
	/// <see cref="IInternalDataServiceRestClient"/> and <see cref="IRawDataServiceRestClient"/>. A new server starts with
	/// <see cref="DefaultConfiguration"/> and no catalogs.
	/// </summary>
	public sealed class StandInServer : IInternalDataServiceRestClient, IRawDataServiceRestClient {
		/// <summary>
		/// The servers live only in this static map, which nothing here clears, so data lasts until
		/// the process ends and is seen by every client of the same address within that process; a
		/// real database server keeps its data on its own side, apart from any client process.
		/// </summary>
		static readonly Dictionary<string, StandInServer> _Servers = new Dictionary<string, StandInServer>(StringComparer.OrdinalIgnoreCase);

		readonly object _Lock = new object();
		readonly Dictionary<Guid, InspectionPlanBase> _Entities = new Dictionary<Guid, InspectionPlanBase>();
		readonly Dictionary<PathInformation, InspectionPlanBase> _ByPath = new Dictionary<PathInformation, InspectionPlanBase>();
		readonly Dictionary<Guid, DataMeasurement> _Measurements = new Dictionary<Guid, DataMeasurement>();
		readonly List<RawData> _RawData = new List<RawData>();
		readonly List<Catalog> _Catalogs = new List<Catalog>();
		readonly Configuration _Configuration = DefaultConfiguration.Create();

		StandInServer(string serviceAddress) {
			ServiceAddress = serviceAddress;
		}

		/// <summary>The server of the service address (compared without case), created on first use.</summary>
		public static StandInServer Get(string serviceAddress) {
			lock (_Servers) {
				var address = serviceAddress ?? "";
				if (!_Servers.TryGetValue(address, out var server)) _Servers.Add(address, server = new StandInServer(address));
				return server;
			}
		}

		public string ServiceAddress { get; }

		#region parts and characteristics

		public Task<IEnumerable<InspectionPlanPart>> GetParts(PathInformation partPath = null, Guid[] partUuids = null, ushort? depth = null, AttributeSelector requestedPartAttributes = null) => Run(() => {
			var parts = _Entities.Values.OfType<InspectionPlanPart>();
			if (partUuids != null) {
				parts = parts.Where(p => partUuids.Contains(p.Uuid));
			}
			else {
				var basePath = partPath ?? PathInformation.Root;
				var maxCount = basePath.Count + (depth ?? 1);
				parts = parts.Where(p => p.Path.StartsWith(basePath) && p.Path.Count <= maxCount);
			}
			return (IEnumerable<InspectionPlanPart>)Sorted(parts).Select(p => (InspectionPlanPart)Copy(p, requestedPartAttributes)).ToArray();
		});

		public Task<IEnumerable<InspectionPlanCharacteristic>> GetCharacteristics(PathInformation partPath = null, ushort? depth = null, AttributeSelector requestedCharacteristicAttributes = null) => Run(() => {
			var basePath = partPath ?? PathInformation.Root;
			var characteristics = _Entities.Values.OfType<InspectionPlanCharacteristic>()
				.Where(c => c.Path.ParentPartPath == basePath && (depth == null || c.Path.Count - basePath.Count <= depth));
			return (IEnumerable<InspectionPlanCharacteristic>)Sorted(characteristics).Select(c => (InspectionPlanCharacteristic)Copy(c, requestedCharacteristicAttributes)).ToArray();
		});

		public Task CreateParts(IEnumerable<InspectionPlanPart> parts) => Run(() => CreateEntities(parts, Entity.Part));
		public Task CreateCharacteristics(IEnumerable<InspectionPlanCharacteristic> characteristics) => Run(() => CreateEntities(characteristics, Entity.Characteristic));
		public Task UpdateParts(IEnumerable<InspectionPlanPart> parts) => Run(() => UpdateEntities(parts, Entity.Part));
		public Task UpdateCharacteristics(IEnumerable<InspectionPlanCharacteristic> characteristics) => Run(() => UpdateEntities(characteristics, Entity.Characteristic));
		public Task DeleteParts(PathInformation partPath) => Run(() => DeleteByPath(partPath, Entity.Part));
		public Task DeleteCharacteristics(PathInformation characteristicPath) => Run(() => DeleteByPath(characteristicPath, Entity.Characteristic));
		public Task DeletePartsByUuids(Guid[] partUuids) => Run(() => DeleteByUuids(partUuids, Entity.Part));
		public Task DeleteCharacteristicsByUuids(Guid[] characteristicUuids) => Run(() => DeleteByUuids(characteristicUuids, Entity.Characteristic));

		void CreateEntities(IEnumerable<InspectionPlanBase> items, Entity entity) {
			// Parents first, so that a batch may hold a part and its children.
			foreach (var item in items.OrderBy(i => i.Path?.Count ?? 0).ToArray()) {
				CheckNewPath(item.Path, entity);
				if (item.Uuid == Guid.Empty) item.Uuid = Guid.NewGuid();
				else if (_Entities.ContainsKey(item.Uuid)) throw new InvalidOperationException($"An entity with the Uuid {item.Uuid} exists already.");
				CheckAttributes(entity, item.Attributes);
				var stored = Copy(item, null);
				_Entities.Add(stored.Uuid, stored);
				_ByPath.Add(stored.Path, stored);
			}
		}

		void UpdateEntities(IEnumerable<InspectionPlanBase> items, Entity entity) {
			foreach (var item in items.OrderBy(i => i.Path?.Count ?? 0).ToArray()) {
				var stored = Find(item.Uuid, entity);
				CheckAttributes(entity, item.Attributes);
				if (item.Path != null && item.Path != stored.Path) Move(stored, item.Path, entity);
				stored.Attributes = CopyAttributes(item.Attributes, null);
			}
		}

		void Move(InspectionPlanBase stored, PathInformation newPath, Entity entity) {
			CheckNewPath(newPath, entity);
			if (newPath.StartsWith(stored.Path)) throw new InvalidOperationException($"{stored.Path} cannot be moved below itself.");
			var oldPath = stored.Path;
			foreach (var item in _Entities.Values.Where(e => e.Path.StartsWith(oldPath)).ToArray()) {
				_ByPath.Remove(item.Path);
				item.Path = PathInformation.Combine(newPath, item.Path.SubPath(oldPath.Count));
				_ByPath.Add(item.Path, item);
			}
		}

		void DeleteByPath(PathInformation path, Entity entity) {
			if (entity == Entity.Part && PathInformation.IsNullOrRoot(path)) {
				DeleteSubtree(PathInformation.Root);
				return;
			}
			if (path == null || !_ByPath.TryGetValue(path, out var item) || EntityOf(item) != entity) throw new KeyNotFoundException($"There is no {entity} {path}.");
			DeleteSubtree(path);
		}

		void DeleteByUuids(Guid[] uuids, Entity entity) {
			foreach (var uuid in uuids) {
				if (_Entities.TryGetValue(uuid, out var item) && EntityOf(item) == entity) DeleteSubtree(item.Path);
			}
		}

		/// <summary>Removes the entities at and below the path, with their measurements, values and raw data.</summary>
		void DeleteSubtree(PathInformation path) {
			foreach (var item in _Entities.Values.Where(e => e.Path.StartsWith(path)).ToArray()) {
				_Entities.Remove(item.Uuid);
				_ByPath.Remove(item.Path);
				if (item is InspectionPlanCharacteristic) {
					foreach (var measurement in _Measurements.Values)
						measurement.Characteristics = measurement.Characteristics.Where(c => c.Uuid != item.Uuid).ToArray();
					_RawData.RemoveAll(r => r.Target.Entity == RawDataEntity.Characteristic && SameUuid(r.Target.Uuid, item.Uuid)
						|| r.Target.Entity == RawDataEntity.Value && StringUuidTools.SplitStringUuidPair(r.Target.Uuid).CharacteristicUuid == item.Uuid);
				}
				else {
					DeleteMeasurementsOf(_Measurements.Values.Where(m => m.PartUuid == item.Uuid).Select(m => m.Uuid).ToArray());
					_RawData.RemoveAll(r => r.Target.Entity == RawDataEntity.Part && SameUuid(r.Target.Uuid, item.Uuid));
				}
			}
		}

		void CheckNewPath(PathInformation path, Entity entity) {
			if (PathInformation.IsNullOrRoot(path)) throw new ArgumentException("An entity needs a path below the root.");
			// A characteristic's path may end in any element that is not a part (characteristic, feature, datum).
			if ((path.Type == InspectionPlanEntity.Part) != (entity == Entity.Part)) throw new ArgumentException($"The path {path} does not end in a {entity}.");
			if (path.ParentPath.Any(e => e.Type != InspectionPlanEntity.Part) && entity == Entity.Part) throw new ArgumentException($"The part {path} lies below a characteristic.");
			if (_ByPath.ContainsKey(path)) throw new InvalidOperationException($"An entity with the path {path} exists already.");
			if (!path.ParentPath.IsRoot && !_ByPath.ContainsKey(path.ParentPath)) throw new InvalidOperationException($"The parent of {path} does not exist.");
		}

		InspectionPlanBase Find(Guid uuid, Entity entity) {
			if (!_Entities.TryGetValue(uuid, out var item) || EntityOf(item) != entity) throw new KeyNotFoundException($"There is no {entity} with the Uuid {uuid}.");
			return item;
		}

		static Entity EntityOf(InspectionPlanBase item) => item is InspectionPlanCharacteristic ? Entity.Characteristic : Entity.Part;

		static IEnumerable<T> Sorted<T>(IEnumerable<T> items) where T : InspectionPlanBase => items.OrderBy(i => i.Path.ToString(), StringComparer.Ordinal);

		static InspectionPlanBase Copy(InspectionPlanBase item, AttributeSelector selector) {
			InspectionPlanBase copy = item is InspectionPlanCharacteristic ? new InspectionPlanCharacteristic() : new InspectionPlanPart();
			copy.Path = item.Path;
			copy.Uuid = item.Uuid;
			copy.Attributes = CopyAttributes(item.Attributes, selector);
			return copy;
		}

		static Attribute[] CopyAttributes(Attribute[] attributes, AttributeSelector selector) =>
			(attributes ?? new Attribute[0]).Where(a => selector == null || selector.Selects(a.Key)).Select(a => new Attribute(a.Key, a.RawValue)).ToArray();

		#endregion

		#region measurements

		public Task<IEnumerable<DataMeasurement>> GetMeasurements(PathInformation partPath = null, Guid[] measurementUuids = null, bool deep = false) =>
			Run(() => (IEnumerable<DataMeasurement>)FindMeasurements(partPath, measurementUuids, deep).Select(m => CopyMeasurement(m, false)).ToArray());

		public Task<IEnumerable<DataMeasurement>> GetMeasurementValues(PathInformation partPath = null, Guid[] measurementUuids = null, bool deep = false) =>
			Run(() => (IEnumerable<DataMeasurement>)FindMeasurements(partPath, measurementUuids, deep).Select(m => CopyMeasurement(m, true)).ToArray());

		public Task CreateMeasurementValues(IEnumerable<DataMeasurement> measurements) => Run(() => {
			foreach (var measurement in measurements) {
				if (measurement.Uuid == Guid.Empty) measurement.Uuid = Guid.NewGuid();
				else if (_Measurements.ContainsKey(measurement.Uuid)) throw new InvalidOperationException($"A measurement with the Uuid {measurement.Uuid} exists already.");
				_Measurements.Add(measurement.Uuid, ToStored(measurement));
			}
		});

		public Task UpdateMeasurementValues(IEnumerable<DataMeasurement> measurements) => Run(() => {
			foreach (var measurement in measurements) {
				if (!_Measurements.ContainsKey(measurement.Uuid)) throw new KeyNotFoundException($"There is no measurement with the Uuid {measurement.Uuid}.");
				_Measurements[measurement.Uuid] = ToStored(measurement);
			}
		});

		public Task DeleteMeasurements(Guid[] measurementUuids) => Run(() => DeleteMeasurementsOf(measurementUuids));

		IEnumerable<DataMeasurement> FindMeasurements(PathInformation partPath, Guid[] measurementUuids, bool deep) {
			IEnumerable<DataMeasurement> measurements = _Measurements.Values;
			if (measurementUuids != null) {
				measurements = measurements.Where(m => measurementUuids.Contains(m.Uuid));
			}
			else if (partPath != null) {
				var parts = new HashSet<Guid>(_Entities.Values.OfType<InspectionPlanPart>()
					.Where(p => deep ? p.Path.StartsWith(partPath) : p.Path == partPath).Select(p => p.Uuid));
				measurements = measurements.Where(m => parts.Contains(m.PartUuid));
			}
			return measurements.ToArray();
		}

		/// <summary>A checked copy for the store; values refer to characteristics of the measured part by Uuid only.</summary>
		DataMeasurement ToStored(DataMeasurement measurement) {
			var part = Find(measurement.PartUuid, Entity.Part);
			CheckAttributes(Entity.Measurement, measurement.Attributes);
			var values = new Dictionary<Guid, DataCharacteristic>();
			foreach (var value in measurement.Characteristics ?? new DataCharacteristic[0]) {
				InspectionPlanBase characteristic;
				if (value.Uuid != Guid.Empty) characteristic = Find(value.Uuid, Entity.Characteristic);
				else if (value.Path == null || !_ByPath.TryGetValue(value.Path, out characteristic) || !(characteristic is InspectionPlanCharacteristic))
					throw new KeyNotFoundException($"There is no characteristic {value.Path}.");
				if (characteristic.Path.ParentPartPath != part.Path) throw new InvalidOperationException($"The characteristic {characteristic.Path} is not one of the part {part.Path}.");
				CheckAttributes(Entity.Value, value.Value?.Attributes);
				values[characteristic.Uuid] = new DataCharacteristic {
					Uuid = characteristic.Uuid,
					Value = new DataValue { Attributes = CopyAttributes(value.Value?.Attributes, null) }
				};
			}
			return new DataMeasurement {
				Uuid = measurement.Uuid,
				PartUuid = part.Uuid,
				Attributes = CopyAttributes(measurement.Attributes, null),
				Characteristics = values.Values.ToArray()
			};
		}

		DataMeasurement CopyMeasurement(DataMeasurement measurement, bool withValues) => new DataMeasurement {
			Uuid = measurement.Uuid,
			PartUuid = measurement.PartUuid,
			Attributes = CopyAttributes(measurement.Attributes, null),
			Characteristics = !withValues ? new DataCharacteristic[0] : measurement.Characteristics.Select(c => new DataCharacteristic {
				Uuid = c.Uuid,
				Path = _Entities[c.Uuid].Path,
				Value = new DataValue { Attributes = CopyAttributes(c.Value.Attributes, null) }
			}).ToArray()
		};

		void DeleteMeasurementsOf(Guid[] measurementUuids) {
			foreach (var uuid in measurementUuids) {
				if (!_Measurements.Remove(uuid)) continue;
				_RawData.RemoveAll(r => r.Target.Entity == RawDataEntity.Measurement && SameUuid(r.Target.Uuid, uuid)
					|| r.Target.Entity == RawDataEntity.Value && StringUuidTools.SplitStringUuidPair(r.Target.Uuid).MeasurementUuid == uuid);
			}
		}

		#endregion

		#region configuration and catalogs

		public Task<Configuration> GetConfiguration() => Run(() => _Configuration.ToSoap().ToRest());

		public Task CreateAttributeDefinitions(Entity entity, IEnumerable<AbstractAttributeDefinition> definitions) => Run(() => {
			foreach (var definition in definitions) {
				if (_Configuration.GetDefinition(definition.Key) != null) throw new InvalidOperationException($"The attribute key {definition.Key} is defined already.");
				CheckDefinition(definition);
				_Configuration.SetDefinitions(entity, _Configuration.GetDefinitions(entity).Concat(new[] { CopyDefinition(definition) }).ToArray());
			}
		});

		public Task UpdateAttributeDefinitions(Entity entity, IEnumerable<AbstractAttributeDefinition> definitions) => Run(() => {
			foreach (var definition in definitions) {
				if (!_Configuration.IsKeyOfType(entity, definition.Key)) throw new KeyNotFoundException($"The attribute key {definition.Key} is not defined for {entity}.");
				CheckDefinition(definition);
				_Configuration.SetDefinitions(entity, _Configuration.GetDefinitions(entity).Select(d => d.Key == definition.Key ? CopyDefinition(definition) : d).ToArray());
			}
		});

		/// <summary>Removes the definitions and the values of these keys.</summary>
		public Task DeleteAttributeDefinitions(Entity entity, ushort[] keys) => Run(() => {
			_Configuration.SetDefinitions(entity, _Configuration.GetDefinitions(entity).Where(d => !keys.Contains(d.Key)).ToArray());
			IEnumerable<IAttributeItem> items;
			switch (entity) {
				case Entity.Part: items = _Entities.Values.OfType<InspectionPlanPart>(); break;
				case Entity.Characteristic: items = _Entities.Values.OfType<InspectionPlanCharacteristic>(); break;
				case Entity.Measurement: items = _Measurements.Values; break;
				case Entity.Value: items = _Measurements.Values.SelectMany(m => m.Characteristics).Select(c => c.Value); break;
				default: items = _Catalogs.SelectMany(c => c.CatalogEntries).Select(e => new CatalogEntryItem(e)); break;
			}
			foreach (var item in items) item.Attributes = item.Attributes.Where(a => !keys.Contains(a.Key)).ToArray();
		});

		public Task<CatalogCollection> GetAllCatalogs() => Run(() => new CatalogCollection(_Catalogs.ToSoap().ToRest()));

		public Task CreateCatalogs(IEnumerable<Catalog> catalogs) => Run(() => {
			foreach (var catalog in catalogs) {
				if (catalog.Uuid == Guid.Empty) catalog.Uuid = Guid.NewGuid();
				else if (FindCatalog(catalog.Uuid, false) != null) throw new InvalidOperationException($"A catalog with the Uuid {catalog.Uuid} exists already.");
				_Catalogs.Add(CheckedCopy(catalog));
			}
		});

		public Task UpdateCatalogs(IEnumerable<Catalog> catalogs) => Run(() => {
			foreach (var catalog in catalogs) {
				var index = _Catalogs.IndexOf(FindCatalog(catalog.Uuid, true));
				_Catalogs[index] = CheckedCopy(catalog);
			}
		});

		public Task DeleteCatalogs(Guid[] catalogUuids) => Run(() => {
			foreach (var uuid in catalogUuids) {
				if (_Configuration.AllAttributes.OfType<CatalogAttributeDefinition>().Any(d => d.Catalog == uuid))
					throw new InvalidOperationException($"The catalog {uuid} is used by an attribute definition.");
				_Catalogs.RemoveAll(c => c.Uuid == uuid);
			}
		});

		public Task CreateCatalogEntries(Guid catalogUuid, IEnumerable<CatalogEntry> entries) => Run(() => {
			var catalog = FindCatalog(catalogUuid, true);
			var copy = CheckedCopy(new Catalog {
				Uuid = catalog.Uuid,
				Name = catalog.Name,
				ValidAttributes = catalog.ValidAttributes,
				CatalogEntries = catalog.CatalogEntries.Concat(entries).ToArray()
			});
			_Catalogs[_Catalogs.IndexOf(catalog)] = copy;
		});

		public Task DeleteCatalogEntries(Guid catalogUuid, short[] entryKeys) => Run(() => {
			var catalog = FindCatalog(catalogUuid, true);
			catalog.CatalogEntries = catalog.CatalogEntries.Where(e => !entryKeys.Contains(e.Key)).ToArray();
		});

		Catalog FindCatalog(Guid uuid, bool required) {
			var catalog = _Catalogs.FirstOrDefault(c => c.Uuid == uuid);
			if (catalog == null && required) throw new KeyNotFoundException($"There is no catalog with the Uuid {uuid}.");
			return catalog;
		}

		/// <summary>A copy of the catalog, checked: valid attributes are catalog attributes, entry keys are unique and entries
		/// hold valid attributes only.</summary>
		Catalog CheckedCopy(Catalog catalog) {
			var valid = catalog.ValidAttributes ?? new ushort[0];
			foreach (var key in valid)
				if (!_Configuration.IsKeyOfType(Entity.Catalog, key)) throw new InvalidOperationException($"The attribute key {key} is not defined for catalogs.");
			var entries = catalog.CatalogEntries ?? new CatalogEntry[0];
			if (entries.GroupBy(e => e.Key).Any(g => g.Count() > 1)) throw new InvalidOperationException($"The catalog {catalog.Name} has entries with the same key.");
			foreach (var entry in entries) {
				var invalid = (entry.Attributes ?? new Attribute[0]).FirstOrDefault(a => !valid.Contains(a.Key));
				if (invalid != null) throw new InvalidOperationException($"The attribute key {invalid.Key} is not valid in the catalog {catalog.Name}.");
			}
			return new[] { catalog }.ToSoap().ToRest().Single();
		}

		void CheckDefinition(AbstractAttributeDefinition definition) {
			if (definition is CatalogAttributeDefinition catalogDefinition) FindCatalog(catalogDefinition.Catalog, true);
		}

		static AbstractAttributeDefinition CopyDefinition(AbstractAttributeDefinition definition) =>
			definition is CatalogAttributeDefinition c
				? (AbstractAttributeDefinition)new CatalogAttributeDefinition(c.Key, c.Description, c.Catalog)
				: new AttributeDefinition(definition.Key, definition.Description, ((AttributeDefinition)definition).Type, ((AttributeDefinition)definition).Length);

		/// <summary>Every key must be defined for the entity; values of typed attributes must be of that type (or empty).</summary>
		void CheckAttributes(Entity entity, Attribute[] attributes) {
			foreach (var attribute in attributes ?? new Attribute[0]) {
				var definition = _Configuration.GetDefinition(entity, attribute.Key);
				if (definition == null) throw new InvalidOperationException($"The attribute key {attribute.Key} is not defined for {entity}.");
				if (attribute.RawValue == null || attribute.RawValue is string { Length: 0 }) continue;
				var valid = true;
				switch (definition) {
					case CatalogAttributeDefinition _:
					case AttributeDefinition { Type: AttributeType.Integer }:
						valid = attribute.TryGetRawValue(out int _);
						break;
					case AttributeDefinition { Type: AttributeType.Float }:
						valid = attribute.TryGetRawValue(out double _);
						break;
					case AttributeDefinition { Type: AttributeType.DateTime }:
						valid = attribute.TryGetRawValue(out DateTime _);
						break;
				}
				if (!valid) throw new FormatException($"The value '{attribute.Value}' of K{attribute.Key} does not fit its type.");
			}
		}

		/// <summary>A catalog entry seen as attribute item, for removing attribute values.</summary>
		sealed class CatalogEntryItem : IAttributeItem {
			readonly CatalogEntry _Entry;
			public CatalogEntryItem(CatalogEntry entry) { _Entry = entry; }
			public Attribute[] Attributes { get => _Entry.Attributes; set => _Entry.Attributes = value; }
			public void SetAttribute(Attribute attribute) => Attributes = Attributes.Where(a => a.Key != attribute.Key).Concat(new[] { attribute }).ToArray();
			public void SetAttribute(ushort key, string value) => SetAttribute(new Attribute(key, value));
		}

		#endregion

		#region raw data

		public Task<RawDataInformation[]> ListRawData(RawDataEntity entity, string[] uuids = null) => Run(() =>
			_RawData.Where(r => r.Target.Entity == entity && (uuids == null || uuids.Any(u => SameUuid(r.Target.Uuid, u))))
				.Select(r => (RawDataInformation)CopyRawData(r, false)).ToArray());

		public Task<byte[]> GetRawData(RawDataTargetEntity target, int key) => Run(() => (byte[])FindRawData(target, key).Data.Clone());

		public Task CreateRawData(RawData data) => Run(() => {
			CheckTarget(data.Target);
			if (data.Key < 0) {
				var keys = _RawData.Where(r => r.Target.Equals(data.Target)).Select(r => r.Key).ToArray();
				data.Key = keys.Length == 0 ? 0 : keys.Max() + 1;
			}
			else if (_RawData.Any(r => r.Target.Equals(data.Target) && r.Key == data.Key)) {
				throw new InvalidOperationException($"{data.Target} has a raw-data file with the key {data.Key} already.");
			}
			data.KeySpecified = true;
			var stored = CopyRawData(data, true);
			stored.Created = stored.LastModified = DateTime.Now;
			_RawData.Add(stored);
		});

		public Task UpdateRawData(RawData data) => Run(() => {
			var stored = FindRawData(data.Target, data.Key);
			var copy = CopyRawData(data, true);
			copy.Created = stored.Created;
			copy.LastModified = DateTime.Now;
			_RawData[_RawData.IndexOf(stored)] = copy;
		});

		public Task DeleteRawData(RawDataTargetEntity target, int? key = null) => Run(() => {
			if (key != null) FindRawData(target, key.Value);
			_RawData.RemoveAll(r => r.Target.Equals(target) && (key == null || r.Key == key));
		});

		RawData FindRawData(RawDataTargetEntity target, int key) =>
			_RawData.FirstOrDefault(r => r.Target.Equals(target) && r.Key == key) ?? throw new KeyNotFoundException($"{target} has no raw-data file with the key {key}.");

		void CheckTarget(RawDataTargetEntity target) {
			switch (target.Entity) {
				case RawDataEntity.Part:
					// The root part (empty Uuid) always exists: it holds the database-wide files.
					var partUuid = new Guid(target.Uuid);
					if (partUuid != Guid.Empty) Find(partUuid, Entity.Part);
					break;
				case RawDataEntity.Characteristic: Find(new Guid(target.Uuid), Entity.Characteristic); break;
				case RawDataEntity.Measurement:
					if (!_Measurements.ContainsKey(new Guid(target.Uuid))) throw new KeyNotFoundException($"There is no measurement with the Uuid {target.Uuid}.");
					break;
				case RawDataEntity.Value:
					var (measurementUuid, characteristicUuid) = StringUuidTools.SplitStringUuidPair(target.Uuid);
					if (!_Measurements.TryGetValue(measurementUuid, out var measurement) || measurement.Characteristics.All(c => c.Uuid != characteristicUuid))
						throw new KeyNotFoundException($"There is no value {target.Uuid}.");
					break;
			}
		}

		static RawData CopyRawData(RawData data, bool withData) => new RawData {
			Target = new RawDataTargetEntity(data.Target.Entity, data.Target.Uuid),
			Key = data.Key,
			KeySpecified = data.KeySpecified,
			FileName = data.FileName,
			MimeType = data.MimeType,
			Size = data.Data?.Length ?? data.Size,
			Created = data.Created,
			LastModified = data.LastModified,
			Data = withData ? (byte[])data.Data?.Clone() ?? new byte[0] : null
		};

		#endregion

		static bool SameUuid(string uuid, Guid other) => Guid.TryParse(uuid, out var guid) && guid == other;
		static bool SameUuid(string uuid, string other) => string.Equals(uuid, other, StringComparison.OrdinalIgnoreCase);

		/// <summary>Runs the request under the server's lock; a failure gives a faulted task, as a remote call would.</summary>
		Task Run(Action request) => Run(() => {
			request();
			return true;
		});

		/// <summary>
		/// The request runs on the calling thread before this method returns, so the caller always
		/// gets a task that is already finished or already faulted; a REST client instead sends the
		/// request over the network, and its task completes only when the response arrives.
		/// </summary>
		Task<T> Run<T>(Func<T> request) {
			try {
				lock (_Lock) return Task.FromResult(request());
			}
			catch (Exception exception) {
				var source = new TaskCompletionSource<T>();
				source.SetException(exception);
				return source.Task;
			}
		}
	}
}
