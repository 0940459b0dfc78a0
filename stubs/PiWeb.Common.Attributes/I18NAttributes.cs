// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Attributes): display name, description and category read from a type's resources.
using System;
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.PiWeb.Common.Attributes {
	/// <summary>The display name is the text <c>key</c> of <c>resourceType</c>'s resources.</summary>
	[AttributeUsage(AttributeTargets.All)]
	public class I18NName : DisplayNameAttribute {
		public I18NName(string key, Type resourceType) : base(key) {
			Key = key;
			ResourceType = resourceType;
		}

		public string Key { get; }
		public Type ResourceType { get; }

		public override string DisplayName => ResourceHelper.Get(ResourceType, Key);
	}

	/// <summary>The description is the text <c>key</c> of <c>resourceType</c>'s resources.</summary>
	[AttributeUsage(AttributeTargets.All)]
	public class I18NDescription : DescriptionAttribute {
		public I18NDescription(string key, Type resourceType) : base(key) {
			Key = key;
			ResourceType = resourceType;
		}

		public string Key { get; }
		public Type ResourceType { get; }

		public override string Description => ResourceHelper.Get(ResourceType, Key);
	}

	/// <summary>The category is the text <c>key</c> of <c>resourceType</c>'s resources.</summary>
	[AttributeUsage(AttributeTargets.All)]
	public class I18NCategory : CategoryAttribute {
		public I18NCategory(string key, Type resourceType) : base(key) {
			Key = key;
			ResourceType = resourceType;
		}

		public string Key { get; }
		public Type ResourceType { get; }

		protected override string GetLocalizedString(string value) => ResourceHelper.Get(ResourceType, value);
	}

	/// <summary>Holder of the texts of the common property categories (used as resource type of <see cref="I18NCategory"/>).</summary>
	public static class WellKnownCategories {
		public const string General = "General";
	}
}
