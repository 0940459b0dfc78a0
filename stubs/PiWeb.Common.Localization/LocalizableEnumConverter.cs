// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Localization): shows enum values through the enum's resources.
using System;
using System.ComponentModel;
using System.Globalization;

namespace Zenlelio.WELVIREL.PiWeb.Common.Localization {
	/// <summary>
	/// Converts an enum value to the text keyed by the value's name in the enum type's resources
	/// (see <see cref="ResourceHelper"/>), and such a text back to the value.
	/// </summary>
	public class LocalizableEnumConverter : EnumConverter {
		public LocalizableEnumConverter(Type type) : base(type) {
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
			if (destinationType == typeof(string) && value != null && EnumType.IsInstanceOfType(value))
				return ResourceHelper.Get(EnumType, value.ToString());
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
			if (value is string text) {
				foreach (var name in Enum.GetNames(EnumType)) {
					if (ResourceHelper.Get(EnumType, name) == text)
						return Enum.Parse(EnumType, name);
				}
			}
			return base.ConvertFrom(context, culture, value);
		}
	}
}
