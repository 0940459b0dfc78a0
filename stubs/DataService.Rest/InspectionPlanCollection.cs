// Stand-in for the maker's data-service API (top-level namespace DataService.Rest): an inspection plan held in memory, keyed by path.
namespace DataService.Rest {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	/// <summary>Parts and characteristics keyed by path, in the order they were added.</summary>
	public class InspectionPlanCollection : IEnumerable<InspectionPlanBase> {
		readonly Dictionary<PathInformation, InspectionPlanBase> _Items = new Dictionary<PathInformation, InspectionPlanBase>();
		readonly List<PathInformation> _Order = new List<PathInformation>();

		public InspectionPlanCollection() { }

		public InspectionPlanCollection(IEnumerable<InspectionPlanBase> items) {
			AddRange(items);
		}

		public int Count => _Order.Count;
		public IEnumerable<PathInformation> Paths => _Order;
		public IEnumerable<InspectionPlanPart> Parts => this.OfType<InspectionPlanPart>();
		public IEnumerable<InspectionPlanCharacteristic> Characteristics => this.OfType<InspectionPlanCharacteristic>();

		/// <summary>The entity at the path, or null; setting replaces it (null removes it).</summary>
		public InspectionPlanBase this[PathInformation path] {
			get => path != null && _Items.TryGetValue(path, out var item) ? item : null;
			set {
				if (value == null) {
					Remove(path);
					return;
				}
				value.Path = path;
				Add(value);
			}
		}

		public bool Contains(PathInformation path) => path != null && _Items.ContainsKey(path);

		/// <summary>Adds the entity, replacing one at the same path.</summary>
		public void Add(InspectionPlanBase item) {
			if (!_Items.ContainsKey(item.Path)) _Order.Add(item.Path);
			_Items[item.Path] = item;
		}

		/// <summary>Adds the entity; if the path is taken, the existing entity stays, takes over the new attributes and
		/// <paramref name="guidMap"/> maps the new Uuid to the existing one.</summary>
		public void Add(InspectionPlanBase item, Dictionary<Guid, Guid> guidMap) {
			if (!_Items.TryGetValue(item.Path, out var existing)) {
				Add(item);
				return;
			}
			foreach (var attribute in item.Attributes) existing.SetAttribute(attribute);
			if (guidMap != null && item.Uuid != existing.Uuid) guidMap[item.Uuid] = existing.Uuid;
		}

		public void AddRange(IEnumerable<InspectionPlanBase> items) {
			foreach (var item in items.ToArray()) Add(item);
		}

		public void AddRange(IEnumerable<InspectionPlanBase> items, Dictionary<Guid, Guid> guidMap) {
			foreach (var item in items.ToArray()) Add(item, guidMap);
		}

		/// <summary>Like <see cref="AddRange(IEnumerable{InspectionPlanBase}, Dictionary{Guid, Guid})"/>: new paths are added,
		/// existing entities take over the attributes.</summary>
		public void AddOrMergeRange(IEnumerable<InspectionPlanBase> items, Dictionary<Guid, Guid> guidMap) => AddRange(items, guidMap);

		public void Remove(PathInformation path) {
			if (path != null && _Items.Remove(path)) _Order.Remove(path);
		}

		public void Clear() {
			_Items.Clear();
			_Order.Clear();
		}

		/// <summary>The characteristics directly below the path.</summary>
		public IEnumerable<InspectionPlanCharacteristic> GetDirectChildren(PathInformation path) =>
			Characteristics.Where(c => !c.Path.IsRoot && c.Path.ParentPath == path).ToArray();

		/// <summary>Puts every path below <paramref name="prefix"/>.</summary>
		public void PrependPath(PathInformation prefix) => Rebuild(p => PathInformation.Combine(prefix, p));

		/// <summary>Replaces the first element of every path by <paramref name="root"/>.</summary>
		public void ReplaceRootPath(PathInformation root) => Rebuild(p => PathInformation.Combine(root, p.SubPath(1)));

		void Rebuild(Func<PathInformation, PathInformation> map) {
			var items = this.ToArray();
			Clear();
			foreach (var item in items) {
				item.Path = map(item.Path);
				Add(item);
			}
		}

		public IEnumerator<InspectionPlanBase> GetEnumerator() => _Order.Select(p => _Items[p]).ToList().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
