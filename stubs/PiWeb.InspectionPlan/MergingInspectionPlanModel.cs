// Stand-in for the maker's inspection-plan library (Zenlelio.WELVIREL.PiWeb.InspectionPlan): an overlay model merged over a base model, and the write of the merge into the base.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan {
	/// <summary>
	/// Shows the base model with the overlay's entities merged in, as MergingModelOptions say: new entities
	/// appear when they may be created, existing ones get the overlay's attributes when they may be updated.
	/// </summary>
	public class MergingInspectionPlanModel : AbstractInspectionPlanModel {
		private readonly AbstractInspectionPlanModel _Base;
		private readonly MergingModelOptions _Options;
		private readonly ImportLog _ImportLog;

		public MergingInspectionPlanModel(AbstractInspectionPlanModel baseModel, AbstractInspectionPlanModel overlayModel = null, MergingModelOptions options = null, ImportLog importLog = null)
			: base(baseModel?.QualityDatabaseFactory) {
			_Base = baseModel ?? throw new ArgumentNullException(nameof(baseModel));
			OverlayModel = overlayModel;
			_Options = options ?? new MergingModelOptions();
			_ImportLog = importLog;
		}

		public AbstractInspectionPlanModel BaseModel => _Base;
		public AbstractInspectionPlanModel OverlayModel { get; }
		/// <summary>The base model is disposed with this model.</summary>
		public bool OwnsBaseModel { get; set; }

		public override Api.DataService.Rest.Configuration Configuration => _Base.Configuration;
		public override CatalogCollection Catalogs => _Base.Catalogs;
		public override DatabaseConnection Connection => _Base.Connection;
		public override bool IsConnected => _Base.IsConnected;
		public override InspectionPlanRawDataModel RawDataModel => _Base.RawDataModel;

		public override IInspectionPlanEntity this[PathInformation path] {
			get {
				if (path == null)
					return null;
				var baseEntity = _Base[path];
				var overlayEntity = OverlayModel?[path];
				if (overlayEntity == null || IsExcludedSide(overlayEntity))
					return baseEntity;
				if (baseEntity == null)
					return MayBeCreated(path) ? MergeNew(overlayEntity) : null;
				return MergeExisting(baseEntity, overlayEntity);
			}
		}

		public override IInspectionPlanEntity this[Guid uuid] {
			get {
				var entity = _Base[uuid] ?? OverlayModel?[uuid];
				return entity == null ? null : this[entity.Path];
			}
		}

		public override IEnumerable<IInspectionPlanEntity> GetChildren(PathInformation path) {
			var paths = _Base.GetChildren(path).Select(e => e.Path);
			if (OverlayModel != null)
				paths = paths.Union(OverlayModel.GetChildren(path).Select(e => e.Path));
			return paths.Select(p => this[p]).Where(e => e != null)
				.OrderBy(e => e.Type == InspectionPlanEntity.Part ? 0 : 1).ThenBy(e => e.Name, StringComparer.OrdinalIgnoreCase).ToList();
		}

		/// <summary>The entity of the base model, before the merge.</summary>
		public IInspectionPlanEntity GetBaseEntity(PathInformation path, bool fetch = true) {
			return path == null ? null : _Base[path];
		}

		/// <summary>Merged entities that don't exist in the base model.</summary>
		public IEnumerable<IInspectionPlanEntity> GetItemsToAdd(EnumerationMode mode) {
			if (OverlayModel == null)
				return Enumerable.Empty<IInspectionPlanEntity>();
			return OverlayModel.EnumerateDescendants(PathInformation.Root, mode)
				.Where(o => _Base[o.Path] == null && !o.Path.IsRoot)
				.Select(o => this[o.Path]).Where(e => e != null).ToList();
		}

		/// <summary>Merged entities of the base model whose attributes the merge changes.</summary>
		public IEnumerable<IInspectionPlanEntity> GetItemsToUpdate(EnumerationMode mode) {
			if (OverlayModel == null)
				return Enumerable.Empty<IInspectionPlanEntity>();
			return OverlayModel.EnumerateDescendants(PathInformation.Root, mode)
				.Select(o => _Base[o.Path]).Where(b => b != null)
				.Select(b => this[b.Path]).Where(m => m != null && IsChanged(_Base[m.Path], m)).ToList();
		}

		/// <summary>True when the entity holds the value (numbers rounded as the options say).</summary>
		public bool IsEqual(AttributeValue value, IInspectionPlanEntity entity, bool ignoreEmpty = false, bool ignoreCase = false) {
			var other = entity?[value.Key];
			if (ignoreEmpty && IsEmpty(other))
				return true;
			return ValuesEqual(value.Value, other, ignoreCase);
		}

		/// <summary>Uuids of the entities at and below the path, in the base and in the overlay.</summary>
		public List<Guid> CollectPathGuids(PathInformation path) {
			var result = new List<Guid>();
			foreach (var model in new[] { _Base, OverlayModel }.Where(m => m != null))
				result.AddRange(model.EnumerateDescendants(path, EnumerationMode.SelfAndDescendants).Select(e => e.Uuid));
			return result.Distinct().ToList();
		}

		/// <summary>Writes the entries of the entities the merge adds or changes (as the items actions say) into the import log.</summary>
		public void CreateImportLogEntriesForAddedOrUpdatedItems(IEnumerable<PathInformation> paths, Dictionary<Guid, Guid> guidMap) {
			if (_ImportLog == null)
				return;
			var selected = SelectedWithAncestors(paths);
			foreach (var entity in GetItemsToAdd(EnumerationMode.Breadth).Where(e => selected == null || selected.Contains(e.Path))) {
				var action = entity.Type == InspectionPlanEntity.Part ? _Options.NewPartsAction : _Options.NewCharacteristicsAction;
				Log(action, string.Format(CultureInfo.CurrentCulture, "New {0}: {1}", entity.Type == InspectionPlanEntity.Part ? "part" : "characteristic", entity.Path));
			}
			foreach (var entity in GetItemsToUpdate(EnumerationMode.Breadth).Where(e => selected == null || selected.Contains(e.Path)))
				Log(_Options.ExistingItemsAction, string.Format(CultureInfo.CurrentCulture, "Changed {0}: {1}", entity.Type == InspectionPlanEntity.Part ? "part" : "characteristic", entity.Path));
		}

		/// <summary>
		/// Writes the merge into the base model (and so to its server): the entities at the paths (all when null) and the
		/// parents they need. guidMap receives, per overlay Uuid, the Uuid the entity has in the base.
		/// </summary>
		public void ApplyChangesToBaseModel(IEnumerable<PathInformation> paths, Dictionary<Guid, Guid> guidMap, VersionInfo versionInfo) {
			if (OverlayModel == null)
				return;
			var target = _Base as WritableInspectionPlanModel ?? throw new InvalidOperationException("The base model of the merge can't be written.");
			var selected = SelectedWithAncestors(paths);
			var created = new List<SimpleInspectionPlanEntity>();
			var updated = new List<SimpleInspectionPlanEntity>();

			foreach (var overlayEntity in OverlayModel.EnumerateDescendants(PathInformation.Root, EnumerationMode.Breadth)) {
				if (selected != null && !selected.Contains(overlayEntity.Path))
					continue;
				var merged = this[overlayEntity.Path];
				if (merged == null)
					continue;
				var baseEntity = _Base[overlayEntity.Path];
				if (baseEntity == null) {
					if (overlayEntity.Path.IsRoot)
						continue;
					var uuid = target[overlayEntity.Uuid] == null && overlayEntity.Uuid != Guid.Empty ? overlayEntity.Uuid : Guid.NewGuid();
					created.Add(SimpleInspectionPlanEntity.From(merged).With(uuid: uuid));
					if (guidMap != null)
						guidMap[overlayEntity.Uuid] = uuid;
				} else {
					if (guidMap != null)
						guidMap[overlayEntity.Uuid] = baseEntity.Uuid;
					// The root is no entity of the server: it is never written.
					if (!overlayEntity.Path.IsRoot && IsChanged(baseEntity, merged))
						updated.Add(SimpleInspectionPlanEntity.From(merged));
				}
			}
			target.Write(created, updated, versionInfo);
		}

		public override void Dispose() {
			if (OwnsBaseModel)
				_Base.Dispose();
		}

		private static HashSet<PathInformation> SelectedWithAncestors(IEnumerable<PathInformation> paths) {
			if (paths == null)
				return null;
			var result = new HashSet<PathInformation>();
			foreach (var path in paths.Where(p => p != null))
				for (var p = path; result.Add(p) && !p.IsRoot; p = p.ParentPath) {
				}
			result.Add(PathInformation.Root);
			return result;
		}

		private void Log(ItemsAction action, string text) {
			switch (action) {
				case ItemsAction.DoNotImport:
					return;
				case ItemsAction.Ignore:
					_ImportLog.AppendStandardFormatedLogItem(LogState.Warning, text);
					break;
				case ItemsAction.Reject:
					_ImportLog.AppendStandardFormatedLogItem(LogState.Error, text);
					break;
				default:
					_ImportLog.AppendStandardFormatedLogItem(LogState.Info, text);
					break;
			}
		}

		/// <summary>Key of the layout type of a characteristic (left or right one of an intersected pair).</summary>
		private const ushort CharacteristicLayoutTypeKey = 2298;

		/// <summary>Left or right characteristics of intersected pairs that the options don't import.</summary>
		private bool IsExcludedSide(IInspectionPlanEntity overlayEntity) {
			if (overlayEntity.Type != InspectionPlanEntity.Characteristic)
				return false;
			var layout = overlayEntity[CharacteristicLayoutTypeKey];
			if (layout == null || !int.TryParse(InspectionPlanEntityExtensions.ToText(layout), NumberStyles.Integer, CultureInfo.InvariantCulture, out var type))
				return false;
			return type == (int)CharacteristicLayoutType.LeftCharacteristicOfIntersected && !_Options.ImportLeftCharacteristics
				|| type == (int)CharacteristicLayoutType.RightCharacteristicOfIntersected && !_Options.ImportRightCharacteristics;
		}

		/// <summary>A new entity appears when its kind may be created, and so may every new entity above it.</summary>
		private bool MayBeCreated(PathInformation path) {
			for (var p = path; !p.IsRoot; p = p.ParentPath) {
				if (_Base[p] != null)
					return true;
				if (!(p.Type == InspectionPlanEntity.Part ? _Options.CreateNewParts : _Options.CreateNewCharacteristics))
					return false;
			}
			return true;
		}

		private IInspectionPlanEntity MergeNew(IInspectionPlanEntity overlayEntity) {
			var attributes = overlayEntity.GetAllAttributes().Where(a => IsDefined(overlayEntity.Type, a.Key));
			if (_Options.UseAttributeFilterForNewEntries)
				attributes = attributes.Where(a => PassesFilter(overlayEntity.Type, a.Key));
			return new SimpleInspectionPlanEntity(overlayEntity.Path, overlayEntity.Uuid, attributes.ToList());
		}

		private IInspectionPlanEntity MergeExisting(IInspectionPlanEntity baseEntity, IInspectionPlanEntity overlayEntity) {
			if (!_Options.UpdateExistingItems)
				return baseEntity;
			var changes = overlayEntity.GetAllAttributes()
				.Where(a => IsDefined(overlayEntity.Type, a.Key) && PassesFilter(overlayEntity.Type, a.Key))
				.ToList();
			if (changes.Count == 0)
				return baseEntity;
			return SimpleInspectionPlanEntity.From(baseEntity).With(changes: changes);
		}

		private bool IsDefined(InspectionPlanEntity type, ushort key) {
			if (!_Options.IgnoreNonExistingAttributes || Configuration == null)
				return true;
			return Configuration.GetDefinition(type == InspectionPlanEntity.Part ? Entity.Part : Entity.Characteristic, key) != null;
		}

		/// <summary>Whether the merge behaviour lets an overlay attribute into an existing entity.</summary>
		private bool PassesFilter(InspectionPlanEntity type, ushort key) {
			var isPart = type == InspectionPlanEntity.Part;
			switch (isPart ? _Options.PartAttributeMergeBehavior : _Options.CharacteristicAttributeMergeBehavior) {
				case AttributeMergeBehavior.Minimal:
					return false;
				case AttributeMergeBehavior.FilterCustomOrPaired:
					var excluded = (isPart ? _Options.CustomPartNonMergeAttributes : _Options.CustomCharacteristicNonMergeAttributes) ?? new ushort[0];
					return !excluded.Contains(key);
				default:
					return true;
			}
		}

		private bool IsChanged(IInspectionPlanEntity before, IInspectionPlanEntity after) {
			if (before == null || after == null)
				return before != after;
			var keys = before.GetAllAttributes().Select(a => a.Key).Union(after.GetAllAttributes().Select(a => a.Key));
			return keys.Any(k => !ValuesEqual(before[k], after[k], false));
		}

		private static bool IsEmpty(object value) => value == null || value is string s && s.Length == 0;

		private bool ValuesEqual(object a, object b, bool ignoreCase) {
			if (IsEmpty(a) || IsEmpty(b))
				return IsEmpty(a) && IsEmpty(b);
			if (a is CatalogEntry || b is CatalogEntry)
				return InspectionPlanEntityExtensions.ToText(a) == InspectionPlanEntityExtensions.ToText(b);
			if (TryGetDouble(a, out var x) && TryGetDouble(b, out var y)) {
				if (_Options.EnableRoundingForValueComparison)
					return Math.Round(x, _Options.DecimalPlacesForValueComparison) == Math.Round(y, _Options.DecimalPlacesForValueComparison);
				return x.Equals(y);
			}
			if (a is DateTime da && b is DateTime db)
				return da.ToUniversalTime() == db.ToUniversalTime();
			return string.Equals(InspectionPlanEntityExtensions.ToText(a), InspectionPlanEntityExtensions.ToText(b), ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
		}

		private static bool TryGetDouble(object value, out double result) {
			switch (value) {
				case double d: result = d; return true;
				case float f: result = f; return true;
				case int i: result = i; return true;
				case short s: result = s; return true;
				case long l: result = l; return true;
				case decimal m: result = (double)m; return true;
			}
			result = 0;
			return false;
		}
	}
}
