// Stand-in for the maker's property grid (Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata): editor metadata of properties and the descriptors a model can adjust.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Reflection;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;

namespace Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata {
	/// <summary>Marker of the metadata that tunes a property's editor.</summary>
	public interface IPropertyMetadata { }

	/// <summary>Shows an enum property with the display names of its values.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class EnumPropertyMetadataAttribute : Attribute, IPropertyMetadata {
		/// <summary>The enum type whose value names are shown.</summary>
		public Type ResourceType { get; set; }

		public string Localize(string name) {
			return ResourceType == null ? name : ResourceHelper.Get(ResourceType, name);
		}

		public object Visualize(string name) {
			return null;
		}

		public string LocalizeDescription(string name) {
			return null;
		}
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class NumericPropertyMetadataAttribute : Attribute, IPropertyMetadata {
		public double MinValue { get; set; } = double.MinValue;
		public double Step { get; set; } = 1;
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class StringPropertyMetadataAttribute : Attribute, IPropertyMetadata {
		public CommitBehavior CommitBehavior { get; set; }
	}

	/// <summary>Metadata of a composite editor, over the metadata of the property it shows.</summary>
	public class CompositePropertyMetadata : IPropertyMetadata {
		public CompositePropertyMetadata(IPropertyMetadata shadowedMetadata) {
			ShadowedMetadata = shadowedMetadata;
		}

		public IPropertyMetadata ShadowedMetadata { get; }
	}

	/// <summary>A model that shows, hides, renames or adds editors of its properties.</summary>
	public interface IPropertyAdjust {
		void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors);
	}

	/// <summary>Describes the editor of one property (or of a computed entry added by the model).</summary>
	public class PropertyDescriptor {
		/// <param name="name">the display name; also the key of an added entry</param>
		/// <param name="propertyType">the type of the edited value</param>
		public PropertyDescriptor(string name, Type propertyType) {
			Key = name;
			Name = name;
			PropertyType = propertyType;
		}

		internal PropertyDescriptor(PropertyInfo property, EditorPropertyAttribute editorProperties) : this(property.Name, property.PropertyType) {
			Property = property;
			EditorProperties = editorProperties;
			Metadata = property.GetCustomAttributes(true).OfType<IPropertyMetadata>().FirstOrDefault();
			Name = property.GetCustomAttribute<DisplayNameAttribute>(true)?.DisplayName ?? property.Name;
			Description = property.GetCustomAttribute<DescriptionAttribute>(true)?.Description;
			var category = property.GetCustomAttribute<CategoryAttribute>(true);
			Category = (category as I18NCategory)?.Key ?? category?.Category;
			CategoryName = category?.Category;
		}

		/// <summary>The property name (or the name given for added entries).</summary>
		public string Key { get; }

		public string Name { get; set; }
		public string Description { get; set; }
		public Type PropertyType { get; }
		public bool IsVisible { get; set; } = true;
		/// <summary>The invariant name of the category.</summary>
		public string Category { get; set; }

		public string CategoryName { get; set; }
		public PropertyInfo Property { get; }
		public IPropertyMetadata Metadata { get; set; }
		public EditorPropertyAttribute EditorProperties { get; set; }

		/// <summary>Replaces the connector of the entry: gets the default connector (null for added entries) and the descriptor.</summary>
		public Func<IPropertyConnector, PropertyDescriptor, IPropertyConnector> CustomConnectProperties { get; set; }
	}

	/// <summary>Descriptors by key, in order of addition.</summary>
	public class DescriptorCollection<T> : List<T> where T : PropertyDescriptor {
		public DescriptorCollection() { }

		public DescriptorCollection(IEnumerable<T> descriptors) : base(descriptors) { }

		public T this[string key] => this.First(d => d.Key == key);
	}
}
