// Stand-in for the maker's property grid (Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels): presenter view models that show and edit a property's values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalaSoft.MvvmLight;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels {
	/// <summary>A presenter of the values of one property; it reads them again when the connector reports a change.</summary>
	public abstract class PropertyViewModelBase : ObservableObject {
		private EditorInfo _EditorInfo;
		private bool _HasDifferentValues;

		protected PropertyViewModelBase(IPropertyConnector connector, IPropertyMetadata metadata) {
			Connector = connector;
			Metadata = metadata;
			connector.PropertyChanged += (s, e) => Refresh();
		}

		protected IPropertyConnector Connector { get; }

		public IPropertyMetadata Metadata { get; }

		public EditorInfo EditorInfo {
			get => _EditorInfo;
			set => Set(ref _EditorInfo, value);
		}

		public bool HasDifferentValues {
			get => _HasDifferentValues;
			protected set => Set(ref _HasDifferentValues, value);
		}

		/// <summary>The commands of the editor's context menu.</summary>
		public IList<CommandInfo> Commands {
			get {
				var commands = new List<CommandInfo>();
				CommandsRequested(commands);
				return commands;
			}
		}

		public void Refresh() {
			RefreshRequested();
			RaisePropertyChanged(string.Empty);
		}

		protected virtual void RefreshRequested() { }

		protected virtual void CommandsRequested(IList<CommandInfo> commands) { }
	}

	public abstract class PropertyViewModelBase<T> : PropertyViewModelBase {
		protected PropertyViewModelBase(IPropertyConnector<T> model, IPropertyMetadata metadata) : base(model, metadata) {
			Model = model;
		}

		public IPropertyConnector<T> Model { get; }
	}

	public interface IEnumItemViewModel {
		object Value { get; }
		string Text { get; }
		object Image { get; }
		string Description { get; }
		bool IsSelected { get; }
	}

	public class EnumItemViewModel : IEnumItemViewModel {
		public EnumItemViewModel(object value, string text, object image, string description, bool isSelected) {
			Value = value;
			Text = text;
			Image = image;
			Description = description;
			IsSelected = isSelected;
		}

		public object Value { get; }
		public string Text { get; }
		public object Image { get; }
		public string Description { get; }
		public bool IsSelected { get; }

		public override string ToString() {
			return Text;
		}
	}

	/// <summary>Chooses one value of an enum from <see cref="Items"/>.</summary>
	public abstract class EnumViewModelBase<T> : PropertyViewModelBase {
		private IReadOnlyList<IEnumItemViewModel> _Items = new IEnumItemViewModel[0];

		protected EnumViewModelBase(IPropertyConnector model, IPropertyMetadata metadata) : base(model, metadata) {
			Model = model;
		}

		public IPropertyConnector Model { get; }

		public IReadOnlyList<IEnumItemViewModel> Items {
			get => _Items;
			protected set => Set(ref _Items, value);
		}

		public IEnumItemViewModel SelectedItem {
			get => HasDifferentValues ? null : Items.FirstOrDefault(i => Equals(i.Value, Model.Value));
			set {
				if (value != null)
					Model.Value = value.Value;
			}
		}

		protected override void RefreshRequested() {
			HasDifferentValues = !CompareHelper.HasOneDistinctValue(Model.Values, out _);
		}
	}

	/// <summary>Chooses a value of the connector's enum type, shown with the names the metadata gives.</summary>
	public class EnumPropertyViewModel : EnumViewModelBase<Enum> {
		public EnumPropertyViewModel(IPropertyConnector model, IPropertyMetadata metadata = null) : base(model, metadata) {
			var enumMetadata = metadata as EnumPropertyMetadataAttribute;
			Items = Enum.GetNames(model.Type)
				.Select(name => (IEnumItemViewModel)new EnumItemViewModel(Enum.Parse(model.Type, name), enumMetadata?.Localize(name) ?? name, enumMetadata?.Visualize(name), enumMetadata?.LocalizeDescription(name), false))
				.ToList();
			RefreshRequested();
		}
	}

	/// <summary>Edits a string value.</summary>
	public class StringPropertyViewModel : PropertyViewModelBase {
		public StringPropertyViewModel(IPropertyConnector model, IPropertyMetadata metadata = null) : base(model, metadata) { }

		public CommitBehavior CommitBehavior => (Metadata as StringPropertyMetadataAttribute)?.CommitBehavior ?? CommitBehavior.Immediate;

		public string Value {
			get => Connector.Value as string;
			set => Connector.Value = value;
		}
	}

	/// <summary>Edits a number, kept at or above the metadata's minimum.</summary>
	public class NumericValuePropertyViewModel : PropertyViewModelBase {
		public NumericValuePropertyViewModel(IPropertyConnector model, IPropertyMetadata metadata = null) : base(model, metadata) { }

		private NumericPropertyMetadataAttribute NumericMetadata => Metadata as NumericPropertyMetadataAttribute ?? new NumericPropertyMetadataAttribute();

		public double Value {
			get => Convert.ToDouble(Connector.Value, CultureInfo.InvariantCulture);
			set {
				var limited = Math.Max(NumericMetadata.MinValue, value);
				Connector.Value = Convert.ChangeType(limited, Connector.Type, CultureInfo.InvariantCulture);
			}
		}
	}
}
