// Stand-in for the maker's property grid (Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels): the description and view model of one editor.
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels {
	public class EditorCategory {
		public EditorCategory(string invariantName, string name) {
			InvariantName = invariantName;
			Name = name ?? invariantName;
		}

		public string InvariantName { get; }
		public string Name { get; }
	}

	/// <summary>What an editor shows: a property of a model, its connector, presenter type and nested editors.</summary>
	public class EditorDescriptor {
		public EditorDescriptor(PropertyDescriptor descriptor, IPropertyConnector connector, IReadOnlyList<EditorDescriptor> children, int position) {
			PropertyDescriptor = descriptor;
			Connector = connector;
			Children = children ?? new EditorDescriptor[0];
			IsComplex = children != null;
			Position = position;
			Category = new EditorCategory(descriptor.Category, descriptor.CategoryName);
		}

		public PropertyDescriptor PropertyDescriptor { get; }
		public string PropertyName => PropertyDescriptor.Key;
		public string Name => PropertyDescriptor.Name;
		public string Description => PropertyDescriptor.Description;
		public EditorCategory Category { get; }
		public int Position { get; }
		public IPropertyConnector Connector { get; }
		public IReadOnlyList<EditorDescriptor> Children { get; }
		public bool IsComplex { get; }
		public bool RefreshEditorOnChange => PropertyDescriptor.EditorProperties?.RefreshEditorOnChange ?? false;

		/// <summary>The presenter view model: the given presenter type, else the default one of the value type (null if none).</summary>
		public object CreatePresenter() {
			if (Connector == null || IsComplex)
				return null;
			var metadata = PropertyDescriptor.Metadata;
			var presenterType = PropertyDescriptor.EditorProperties?.PresenterType;
			if (presenterType != null)
				return Activator.CreateInstance(presenterType, Connector, metadata);
			var type = Connector.Type;
			if (type.IsEnum)
				return new EnumPropertyViewModel(Connector, metadata ?? new EnumPropertyMetadataAttribute { ResourceType = type });
			if (type == typeof(string))
				return new StringPropertyViewModel(Connector, metadata);
			if (type == typeof(int) || type == typeof(double) || type == typeof(decimal) || type == typeof(long))
				return new NumericValuePropertyViewModel(Connector, metadata);
			return null;
		}
	}

	/// <summary>An editor: its presenter and nested editors; <see cref="ValueChanged"/> fires when the property changes.</summary>
	public abstract class EditorViewModel : ObservableObject {
		protected EditorViewModel(EditorDescriptor editorDescriptor, EditorViewModel parent) {
			Model = editorDescriptor;
			Parent = parent;
			Presenter = editorDescriptor.CreatePresenter();
			Children = editorDescriptor.Children.Select(CreateChildEditor).ToList();
			if (editorDescriptor.Connector != null)
				editorDescriptor.Connector.PropertyChanged += (s, e) => OnValueChanged();
			foreach (var child in Children)
				child.ValueChanged += (s, e) => OnValueChanged();
		}

		public EditorDescriptor Model { get; }
		public EditorViewModel Parent { get; }
		public object Presenter { get; }
		public IReadOnlyList<EditorViewModel> Children { get; }
		public bool IsComplex => Model.IsComplex;
		public string Name => Model.Name;
		public string Description => Model.Description;

		public event EventHandler ValueChanged;

		protected abstract EditorViewModel CreateChildEditor(EditorDescriptor editorDescriptor);

		public void Refresh() {
			(Presenter as PropertyViewModelBase)?.Refresh();
			RaisePropertyChanged(string.Empty);
		}

		private void OnValueChanged() {
			ValueChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
