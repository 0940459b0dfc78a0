// Stand-in for the maker's inspection-plan library (Zenlelio.WELVIREL.PiWeb.InspectionPlan): the entities (parts, characteristics) of the inspection-plan models.
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan {
	/// <summary>A part or characteristic of a model; attribute values are typed (string, int, double, DateTime, CatalogEntry).</summary>
	public interface IInspectionPlanEntity {
		PathInformation Path { get; }
		InspectionPlanEntity Type { get; }
		Guid Uuid { get; }
		string Name { get; }
		object this[ushort key] { get; }
		IEnumerable<AttributeValue> GetAllAttributes();
	}

	/// <summary>The plain entity the models keep.</summary>
	public class SimpleInspectionPlanEntity : IInspectionPlanEntity {
		private readonly Dictionary<ushort, object> _Attributes;

		public SimpleInspectionPlanEntity(PathInformation path, Guid uuid, IEnumerable<AttributeValue> attributes = null) {
			Path = path ?? PathInformation.Root;
			Uuid = uuid;
			_Attributes = new Dictionary<ushort, object>();
			foreach (var attribute in attributes ?? Enumerable.Empty<AttributeValue>())
				if (attribute.Value != null)
					_Attributes[attribute.Key] = attribute.Value;
		}

		public PathInformation Path { get; }
		public InspectionPlanEntity Type => Path.Type;
		public Guid Uuid { get; }
		public string Name => Path.Name;

		public object this[ushort key] => _Attributes.TryGetValue(key, out var value) ? value : null;

		public IEnumerable<AttributeValue> GetAllAttributes() {
			return _Attributes.Select(a => new AttributeValue(a.Key, a.Value)).ToList();
		}

		/// <summary>A copy with another path, Uuid or attribute values (a null value removes the attribute).</summary>
		public SimpleInspectionPlanEntity With(PathInformation path = null, Guid? uuid = null, IEnumerable<AttributeValue> changes = null) {
			var attributes = new Dictionary<ushort, object>(_Attributes);
			foreach (var change in changes ?? Enumerable.Empty<AttributeValue>())
				attributes[change.Key] = change.Value;
			return new SimpleInspectionPlanEntity(path ?? Path, uuid ?? Uuid, attributes.Select(a => new AttributeValue(a.Key, a.Value)));
		}

		public static SimpleInspectionPlanEntity From(IInspectionPlanEntity entity) {
			return entity as SimpleInspectionPlanEntity ?? new SimpleInspectionPlanEntity(entity.Path, entity.Uuid, entity.GetAllAttributes());
		}

		public override string ToString() => Path.ToString();
	}
}
