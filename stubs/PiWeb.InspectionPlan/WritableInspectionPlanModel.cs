// Stand-in for the maker's inspection-plan library (Zenlelio.WELVIREL.PiWeb.InspectionPlan): a model holding its entities; with a server connection its writes go to the server.
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan {
	/// <summary>What the server says about itself.</summary>
	public class ModelServiceInformation {
		public bool SecurityEnabled { get; set; }
	}

	public class WritableInspectionPlanModel : AbstractInspectionPlanModel {
		private readonly Dictionary<PathInformation, SimpleInspectionPlanEntity> _Entities = new Dictionary<PathInformation, SimpleInspectionPlanEntity>();
		private readonly Dictionary<Guid, SimpleInspectionPlanEntity> _EntitiesByUuid = new Dictionary<Guid, SimpleInspectionPlanEntity>();
		private readonly Dictionary<PathInformation, List<PathInformation>> _Children = new Dictionary<PathInformation, List<PathInformation>>();
		private ServerAccess _Server;
		private bool? _Versioning;

		protected WritableInspectionPlanModel(IQualityDatabaseFactory qualityDatabaseFactory, Api.DataService.Rest.Configuration configuration = null, CatalogCollection catalogs = null)
			: base(qualityDatabaseFactory) {
			Configuration = configuration ?? new Api.DataService.Rest.Configuration();
			Catalogs = catalogs ?? new CatalogCollection();
		}

		/// <summary>A model with the entities, configuration, catalogs and connection of the source.</summary>
		public WritableInspectionPlanModel(AbstractInspectionPlanModel source)
			: this(source.QualityDatabaseFactory, source.Configuration, source.Catalogs) {
			Connection = source.Connection;
			if (source is WritableInspectionPlanModel writable) {
				_Server = writable._Server;
				_Versioning = writable._Versioning;
				ServiceInformation = writable.ServiceInformation;
			}
			foreach (var entity in source.EnumerateDescendants(PathInformation.Root, EnumerationMode.RecursiveIncludingRoot))
				Store(SimpleInspectionPlanEntity.From(entity));
		}

		public override bool IsConnected => _Server != null;
		public override InspectionPlanRawDataModel RawDataModel => _Server?.RawDataModel;
		public ModelServiceInformation ServiceInformation { get; protected set; } = new ModelServiceInformation();
		public Notifier Notifier { get; } = new Notifier();

		/// <summary>Changes are written with a version comment; by default as the server's configuration says.</summary>
		public bool Versioning {
			get => _Versioning ?? (Configuration != null && Configuration.VersioningType != VersioningType.Off);
			set => _Versioning = value;
		}

		internal ServerAccess Server => _Server;

		public override IInspectionPlanEntity this[PathInformation path] => path != null && _Entities.TryGetValue(path, out var entity) ? entity : null;
		public override IInspectionPlanEntity this[Guid uuid] => _EntitiesByUuid.TryGetValue(uuid, out var entity) ? entity : null;

		public override IEnumerable<IInspectionPlanEntity> GetChildren(PathInformation path) {
			if (path == null || !_Children.TryGetValue(path, out var children))
				return Enumerable.Empty<IInspectionPlanEntity>();
			return children.Select(p => _Entities[p]).OrderBy(e => e.Type == InspectionPlanEntity.Part ? 0 : 1).ThenBy(e => e.Name, StringComparer.OrdinalIgnoreCase).ToList();
		}

		/// <summary>Sets a value in the model (null removes it); the server is written by ApplyChangesToBaseModel of a merging model.</summary>
		public void SetAttributeValue(IInspectionPlanEntity entity, ushort key, object value) {
			var stored = entity == null ? null : this[entity.Path] as SimpleInspectionPlanEntity;
			if (stored != null)
				Store(stored.With(changes: new[] { new AttributeValue(key, value) }));
		}

		/// <summary>Adds or replaces the entity (by path); an entity with the root path is the root part.</summary>
		protected void Store(SimpleInspectionPlanEntity entity) {
			if (_Entities.TryGetValue(entity.Path, out var old))
				_EntitiesByUuid.Remove(old.Uuid);
			else if (!entity.Path.IsRoot) {
				var parent = entity.Path.ParentPath;
				if (!_Children.TryGetValue(parent, out var siblings))
					_Children[parent] = siblings = new List<PathInformation>();
				siblings.Add(entity.Path);
			}
			_Entities[entity.Path] = entity;
			_EntitiesByUuid[entity.Uuid] = entity;
		}

		protected void Clear() {
			_Entities.Clear();
			_EntitiesByUuid.Clear();
			_Children.Clear();
		}

		/// <summary>Loads configuration, catalogs and the part tree (and characteristics when asked) from the server of the connection.</summary>
		protected void ConnectTo(DatabaseConnection connection, Api.Common.Client.ILoginRequestHandler loginRequestHandler, bool withCharacteristics) {
			var server = new ServerAccess(QualityDatabaseFactory, connection, loginRequestHandler);
			var content = server.Load(withCharacteristics);
			Clear();
			Connection = connection;
			Configuration = content.Configuration;
			Catalogs = content.Catalogs;
			ServiceInformation = new ModelServiceInformation();
			if (!content.Entities.Any(e => e.Path.IsRoot))
				Store(new SimpleInspectionPlanEntity(PathInformation.Root, Guid.Empty));
			foreach (var item in content.Entities.OrderBy(e => e.Path.Count))
				Store(item.ToSimpleInspectionPlanEntity(Configuration, Catalogs));
			_Server = server;
			OnConnectionStateChanged();
		}

		/// <summary>Writes new and changed entities: to the server when connected, then into the model.</summary>
		internal void Write(IList<SimpleInspectionPlanEntity> created, IList<SimpleInspectionPlanEntity> updated, VersionInfo versionInfo) {
			_Server?.WriteEntities(created.Select(e => e.ToInspectionPlanBase()).ToList(), updated.Select(e => e.ToInspectionPlanBase()).ToList(), Versioning ? versionInfo : null);
			foreach (var entity in created.Concat(updated).OrderBy(e => e.Path.Count))
				Store(entity);
		}

		/// <summary>Replaces the catalogs (written to the server when connected).</summary>
		internal void WriteCatalogs(IList<Catalog> changed) {
			if (changed.Count == 0)
				return;
			_Server?.WriteCatalogs(changed);
			var catalogs = new CatalogCollection(Catalogs);
			foreach (var catalog in changed)
				catalogs.Add(catalog);
			Catalogs = catalogs;
		}
	}
}
