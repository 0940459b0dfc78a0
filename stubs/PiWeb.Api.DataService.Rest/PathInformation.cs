// Stand-in for the maker's data-service API (Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest): paths of parts and characteristics.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>Kind of an element of an inspection-plan path.</summary>
	public enum InspectionPlanEntity {
		Part,
		Characteristic,
		/// <summary>The kind the import gives characteristic path elements: a characteristic.</summary>
		Feature = Characteristic,
		Datum
	}

	/// <summary>One named element of a path; value equality on type and name.</summary>
	public sealed class PathElement : IEquatable<PathElement> {
		public PathElement(InspectionPlanEntity type, string value) {
			Type = type;
			Value = value ?? "";
		}

		public InspectionPlanEntity Type { get; set; }
		public string Value { get; set; }
		public bool IsEmpty => string.IsNullOrEmpty(Value);

		public static PathElement Char(string name) => new PathElement(InspectionPlanEntity.Characteristic, name);

		public bool Equals(PathElement other) => other is not null && Type == other.Type && string.Equals(Value, other.Value, StringComparison.Ordinal);
		public override bool Equals(object obj) => Equals(obj as PathElement);
		public override int GetHashCode() => ((int)Type * 397) ^ StringComparer.Ordinal.GetHashCode(Value);
		public override string ToString() => Value;
	}

	/// <summary>Path of an inspection-plan entity from the root, as a list of elements; value equality.</summary>
	public sealed class PathInformation : IEquatable<PathInformation>, IEnumerable<PathElement> {
		public static readonly PathInformation Root = new PathInformation();

		readonly PathElement[] _Elements;

		public PathInformation() { _Elements = new PathElement[0]; }
		public PathInformation(PathElement element) { _Elements = new[] { element }; }
		public PathInformation(IEnumerable<PathElement> elements) { _Elements = elements.ToArray(); }
		public PathInformation(params PathElement[] elements) { _Elements = elements.ToArray(); }

		public int Count => _Elements.Length;
		public bool IsRoot => _Elements.Length == 0;
		public PathElement this[int index] => _Elements[index];

		/// <summary>Name of the last element ("" for the root).</summary>
		public string Name => IsRoot ? "" : _Elements[_Elements.Length - 1].Value;
		/// <summary>Type of the last element (Part for the root).</summary>
		public InspectionPlanEntity Type => IsRoot ? InspectionPlanEntity.Part : _Elements[_Elements.Length - 1].Type;
		/// <summary>Last element (null for the root).</summary>
		public PathElement TypedName => IsRoot ? null : _Elements[_Elements.Length - 1];

		/// <summary>Path without its last element (the root for the root).</summary>
		public PathInformation ParentPath => IsRoot ? this : new PathInformation(_Elements.Take(_Elements.Length - 1));

		/// <summary>Path of the nearest part above the last element (the path itself reduced to its leading part elements).</summary>
		public PathInformation ParentPartPath {
			get {
				var parent = ParentPath;
				var count = 0;
				while (count < parent.Count && parent._Elements[count].Type == InspectionPlanEntity.Part) count++;
				return new PathInformation(parent._Elements.Take(count));
			}
		}

		public PathInformation Parent() => ParentPath;

		/// <summary>Path without its first <paramref name="start"/> elements.</summary>
		public PathInformation SubPath(int start) => new PathInformation(_Elements.Skip(start));

		/// <summary>Path relative to <paramref name="basePath"/> (which must be a prefix); otherwise the path itself.</summary>
		public PathInformation RelativeTo(PathInformation basePath) => StartsWith(basePath) ? SubPath(basePath.Count) : this;

		public bool StartsWith(PathInformation prefix) {
			if (prefix is null || prefix.Count > Count) return false;
			for (var i = 0; i < prefix.Count; i++)
				if (!_Elements[i].Equals(prefix._Elements[i])) return false;
			return true;
		}

		public static bool IsNullOrRoot(PathInformation path) => path is null || path.IsRoot;
		public static PathInformation Combine(PathInformation path, PathElement element) => new PathInformation((path ?? Root)._Elements.Concat(new[] { element }));
		public static PathInformation Combine(PathInformation path, PathInformation subPath) => new PathInformation((path ?? Root)._Elements.Concat((subPath ?? Root)._Elements));

		public IEnumerator<PathElement> GetEnumerator() => ((IEnumerable<PathElement>)_Elements).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public bool Equals(PathInformation other) => other is not null && _Elements.SequenceEqual(other._Elements);
		public override bool Equals(object obj) => Equals(obj as PathInformation);
		public override int GetHashCode() {
			var hash = 17;
			foreach (var element in _Elements) hash = hash * 31 + element.GetHashCode();
			return hash;
		}
		public static bool operator ==(PathInformation a, PathInformation b) => a is null ? b is null : a.Equals(b);
		public static bool operator !=(PathInformation a, PathInformation b) => !(a == b);
		public static PathInformation operator +(PathInformation path, PathInformation subPath) => Combine(path, subPath);

		/// <summary>"/"-separated names: "/Part/Char".</summary>
		public override string ToString() => "/" + string.Join("/", _Elements.Select(e => e.Value));
	}
}
