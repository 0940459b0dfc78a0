// Stand-in for the maker's property grid (Zenlelio.WELVIREL.PiWeb.PropertyGrid): builds editor descriptions from a model's properties and holds the editors shown.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata.PropertyDescriptor;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid {
	public static class DefaultPropertyParser {
		/// <summary>
		/// The editors of the model's properties marked with <see cref="EditorPropertyAttribute"/>, as adjusted by the
		/// model (<see cref="IPropertyAdjust"/>), visible ones only, in order of position.
		/// </summary>
		public static IReadOnlyList<EditorDescriptor> MakeEditorsFromProperties(object model) {
			var descriptors = new DescriptorCollection<PropertyDescriptor>();
			if (model == null)
				return new EditorDescriptor[0];
			foreach (var property in model.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
				var editorProperty = property.GetCustomAttribute<EditorPropertyAttribute>(true);
				if (editorProperty != null)
					descriptors.Add(new PropertyDescriptor(property, editorProperty));
			}
			(model as IPropertyAdjust)?.AdjustProperties(descriptors);

			return descriptors.Where(d => d.IsVisible)
				.Select(d => CreateEditor(model, d))
				.OrderBy(e => e.Position)
				.ToList();
		}

		private static EditorDescriptor CreateEditor(object model, PropertyDescriptor descriptor) {
			var connector = descriptor.Property != null ? ReflectionPropertyConnector<object>.Create(model, descriptor.Property) : null;
			if (descriptor.CustomConnectProperties != null)
				connector = descriptor.CustomConnectProperties(connector, descriptor);

			var editorProperties = descriptor.EditorProperties ?? new EditorPropertyAttribute();
			var composite = descriptor.Property?.GetCustomAttribute<CompositeEditorPropertyAttribute>(true);
			IReadOnlyList<EditorDescriptor> children = null;
			if (editorProperties.EntryType == EditorPropertyEntryType.CompositeEditorProperty)
				children = MakeEditorsFromProperties(connector?.Value);

			return new EditorDescriptor(descriptor, connector, children, composite?.Position ?? editorProperties.Position);
		}
	}

	/// <summary>The editors of one model; <see cref="EditorPropertyChanged"/> reports a changed property by its name.</summary>
	public class EditorSet : ObservableCollection<EditorViewModel> {
		[Flags]
		public enum Options {
			None = 0,
			GroupElements = 1,
			RemoveEmptyCategories = 2
		}

		private readonly Options _Options;
		private readonly Func<EditorDescriptor, EditorViewModel, EditorViewModel> _CreateEditor;

		public static EditorSet Empty => new EditorSet(new EditorDescriptor[0], Options.None, null);

		public EditorSet(IEnumerable<EditorDescriptor> editors, Options options, Func<EditorDescriptor, EditorViewModel, EditorViewModel> createEditor) {
			_Options = options;
			_CreateEditor = createEditor;
			AddEditors(editors);
		}

		public event PropertyChangedEventHandler EditorPropertyChanged;

		/// <summary>The editor of the named property, searched through the nested editors too.</summary>
		public EditorViewModel FindEditor(string propertyName) {
			return Flatten(this).FirstOrDefault(e => e.Model.PropertyName == propertyName);
		}

		/// <summary>Replaces the editors by new ones made from the descriptions.</summary>
		public void ApplyUpdatedEditors(IEnumerable<EditorDescriptor> editors) {
			foreach (var editor in this)
				editor.ValueChanged -= OnEditorValueChanged;
			Clear();
			AddEditors(editors);
		}

		/// <summary>Lets every presenter read its values again.</summary>
		public void Notify() {
			foreach (var editor in Flatten(this))
				editor.Refresh();
		}

		private void AddEditors(IEnumerable<EditorDescriptor> editors) {
			if ((_Options & Options.RemoveEmptyCategories) != 0)
				editors = editors.Where(e => !e.IsComplex || e.Children.Count > 0);
			if ((_Options & Options.GroupElements) != 0)
				editors = editors.OrderBy(e => e.Category.InvariantName ?? "");
			foreach (var descriptor in editors) {
				var editor = _CreateEditor(descriptor, null);
				editor.ValueChanged += OnEditorValueChanged;
				Add(editor);
			}
		}

		private void OnEditorValueChanged(object sender, EventArgs e) {
			EditorPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(((EditorViewModel)sender).Model.PropertyName));
		}

		private static IEnumerable<EditorViewModel> Flatten(IEnumerable<EditorViewModel> editors) {
			foreach (var editor in editors) {
				yield return editor;
				foreach (var child in Flatten(editor.Children))
					yield return child;
			}
		}
	}
}
