// Stand-in for the maker's property grid (Zenlelio.WELVIREL.PiWeb.PropertyGrid): the attributes that mark the edited properties, and small helpers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid {
	public enum EditorPropertyEntryType {
		Default,
		CompositeEditorProperty
	}

	public enum CommitBehavior {
		Immediate,
		OnDemand
	}

	/// <summary>Marks a property that gets an editor in the property grid.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class EditorPropertyAttribute : Attribute {
		public int Position { get; set; }
		public Type ResourceType { get; set; }
		public bool RefreshEditorOnChange { get; set; }

		/// <summary>The presenter view model, created with (connector, metadata); null for the default one of the property type.</summary>
		public Type PresenterType { get; set; }

		public EditorPropertyEntryType EntryType { get; set; }
	}

	/// <summary>Shows the named sub-properties of the property's value as one group.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class CompositeEditorPropertyAttribute : Attribute {
		public CompositeEditorPropertyAttribute(string[] properties) {
			Properties = properties;
		}

		public string[] Properties { get; }
		public int Position { get; set; }
		public string GroupProperty { get; set; }
		public bool CanCollapseChildren { get; set; } = true;
	}

	/// <summary>The property changes with the named one.</summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public class DependsOnAttribute : Attribute {
		public DependsOnAttribute(string propertyName) {
			PropertyName = propertyName;
		}

		public string PropertyName { get; }
	}

	/// <summary>Help text shown with an editor.</summary>
	public class EditorInfo {
		private EditorInfo(string title, string description) {
			Title = title;
			Description = description;
		}

		public string Title { get; }
		public string Description { get; }

		public static EditorInfo Help(string title, string description) {
			return new EditorInfo(title, description);
		}
	}

	/// <summary>A command of an editor's context menu; the handler gets whether to execute and returns whether it can.</summary>
	public class CommandInfo {
		public enum Rules {
			AlwaysEnabled,
			PasteRequiresEnabled,
			CanExecute,
			CanWrite
		}

		public CommandInfo(Rules rule, Func<bool, bool> handler) {
			Rule = rule;
			Handler = handler;
		}

		public Rules Rule { get; }
		public Func<bool, bool> Handler { get; }

		public bool CanExecute() {
			return Handler(false);
		}

		public bool Execute() {
			return Handler(true);
		}
	}

	public static class CompareHelper {
		/// <summary>Whether all values are equal; <paramref name="value"/> is that value (or null).</summary>
		public static bool HasOneDistinctValue(IEnumerable<object> values, out object value) {
			var distinct = values.Distinct().Take(2).ToList();
			value = distinct.Count == 1 ? distinct[0] : null;
			return distinct.Count == 1;
		}
	}
}
