// Stand-in for the maker's inspection-plan library (Zenlelio.WELVIREL.PiWeb.InspectionPlan): base of the inspection-plan models (a tree of parts and characteristics by path).
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan {
	public abstract class AbstractInspectionPlanModel : IDisposable {
		protected AbstractInspectionPlanModel(IQualityDatabaseFactory qualityDatabaseFactory) {
			QualityDatabaseFactory = qualityDatabaseFactory;
		}

		public IQualityDatabaseFactory QualityDatabaseFactory { get; protected set; }
		public virtual DatabaseConnection Connection { get; protected set; }
		public virtual Api.DataService.Rest.Configuration Configuration { get; protected set; }
		public virtual CatalogCollection Catalogs { get; protected set; }
		public virtual bool IsConnected => false;
		/// <summary>Raw data of the entities on the server; null when the model has no server.</summary>
		public virtual InspectionPlanRawDataModel RawDataModel => null;

		public event EventHandler ConnectionStateChanged;

		protected void OnConnectionStateChanged() {
			ConnectionStateChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>The entity at the path, or null.</summary>
		public abstract IInspectionPlanEntity this[PathInformation path] { get; }

		/// <summary>The entity with the Uuid, or null.</summary>
		public virtual IInspectionPlanEntity this[Guid uuid] => EnumerateDescendants(PathInformation.Root, EnumerationMode.RecursiveIncludingRoot).FirstOrDefault(e => e.Uuid == uuid);

		/// <summary>The direct children of the path, parts and characteristics ordered by name.</summary>
		public abstract IEnumerable<IInspectionPlanEntity> GetChildren(PathInformation path);

		/// <summary>The entities below (and, by mode, at) the start path. fetch and includeInvisible are accepted for the callers; these models hold everything they show.</summary>
		public IEnumerable<IInspectionPlanEntity> EnumerateDescendants(PathInformation start, EnumerationMode mode = EnumerationMode.Recursive, bool fetch = true, bool includeInvisible = true) {
			start = start ?? PathInformation.Root;
			var self = this[start];
			var withStart = mode != EnumerationMode.Recursive;
			if (withStart && self != null)
				yield return self;

			if (mode == EnumerationMode.Breadth) {
				var level = new List<PathInformation> { start };
				while (level.Count > 0) {
					var next = new List<PathInformation>();
					foreach (var path in level)
						foreach (var child in GetChildren(path)) {
							yield return child;
							next.Add(child.Path);
						}
					level = next;
				}
				yield break;
			}

			var stack = new Stack<IInspectionPlanEntity>(OrderForDepthFirst(GetChildren(start), mode).Reverse());
			while (stack.Count > 0) {
				var item = stack.Pop();
				yield return item;
				if (mode == EnumerationMode.StartAndStopAtResultCharacteristic && item.Type == InspectionPlanEntity.Characteristic)
					continue;
				foreach (var child in OrderForDepthFirst(GetChildren(item.Path), mode).Reverse())
					stack.Push(child);
			}
		}

		private static IEnumerable<IInspectionPlanEntity> OrderForDepthFirst(IEnumerable<IInspectionPlanEntity> children, EnumerationMode mode) {
			return mode == EnumerationMode.DetailOrder ? children.OrderBy(c => c.Type == InspectionPlanEntity.Part ? 1 : 0).ToList() : children.ToList();
		}

		public virtual void Dispose() {
		}
	}
}
