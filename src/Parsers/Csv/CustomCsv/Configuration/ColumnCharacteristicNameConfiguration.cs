/*
 * Holds the settings for how characteristic names are derived from columns, and lets the property
 * grid show one extra editor that depends on the chosen name type. The constructor gives the
 * nested separator configuration and the mapping fresh empty objects. The type and the system
 * variable settings come from its arguments. When the grid asks, AdjustProperties reads
 * ColumnCharacteristicNameType and adds either a custom extension mapping editor or a path
 * separator editor, both bound back to this same instance.
 */
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration
{
	public class ColumnCharacteristicNameConfiguration : IPropertyAdjust
	{
		public ColumnCharacteristicNameConfiguration(ColumnCharacteristicNameType type, bool useSysVarExpr = false, string sysVarExpr = "")
		{
			ColumnCharacteristicNamePathSeparatorConfiguration = new ColumnCharacteristicNamePathSeparatorConfiguration();
			ColumnCharacteristicNameType = type;
			UseSysVarExpr = useSysVarExpr;
			SysVarExpr = sysVarExpr;
			CustomExtensionMapping = new InsertionOrderedDictionary<string, string>();
		}

		public ColumnCharacteristicNamePathSeparatorConfiguration ColumnCharacteristicNamePathSeparatorConfiguration { get; set; }

		#region Compatibility

		/// <summary>
		/// A change to this value asks the editor to refresh, and AdjustProperties picks its extra
		/// descriptor from it.
		/// </summary>
		[I18NName("Prop.ColumnCharacteristicNameType", typeof(ColumnCharacteristicNameConfiguration))]
		[I18NDescription("ColumnCharacteristicNameType", typeof(ColumnCharacteristicNameConfiguration))]
		[EditorProperty(RefreshEditorOnChange = true, Position = 6)]
		[EnumPropertyMetadata(ResourceType = typeof(ColumnCharacteristicNameType))]
		public ColumnCharacteristicNameType ColumnCharacteristicNameType { get; set; }

		#endregion

		public bool UseSysVarExpr { get; set; }
		public string SysVarExpr { get; set; }

		public InsertionOrderedDictionary<string, string> CustomExtensionMapping { get; set; }

		public void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
		{
			if (ColumnCharacteristicNameType == ColumnCharacteristicNameType.Extension)
			{
				// The connector ignores both callback arguments and always wraps this instance, so
				// the mapping presenter works on this object.
				var pd = new PropertyDescriptor(ResourceHelper.Get<ColumnCharacteristicNameConfiguration>("Prop.CustomExtensionMapping"), typeof(ColumnCharacteristicNameConfiguration))
				{
					Description = ResourceHelper.Get<ColumnCharacteristicNameConfiguration>("CustomExtensionMapping"),
					CustomConnectProperties = (_, __) => new ObjectWrapperPropertyConnector<ColumnCharacteristicNameConfiguration>(this),
					EditorProperties = new EditorPropertyAttribute
					{
						RefreshEditorOnChange = true,
						PresenterType = typeof(ColumnCharacteristicCustomExtensionMappingPropertyViewModel),
						Position = 8,
					}
				};
				propertyDescriptors.Add(pd);
				// Returning here keeps the two descriptors exclusive. Both use Position 8, so only
				// one of them ever occupies that slot.
				return;
			}

			// Every type other than Extension gets the path separator editor.
			var descriptor = new PropertyDescriptor(ResourceHelper.Get<ColumnCharacteristicNameConfiguration>("Prop.Separator"), typeof(ColumnCharacteristicNameConfiguration))
			{
				Description = ResourceHelper.Get<ColumnCharacteristicNameConfiguration>("Separator"),
				CustomConnectProperties = (_, __) => new ObjectWrapperPropertyConnector<ColumnCharacteristicNameConfiguration>(this),
				EditorProperties = new EditorPropertyAttribute
				{
					RefreshEditorOnChange = true,
					PresenterType = typeof(ColumnCharacteristicPathSeparatorPropertyViewModel),
					Position = 8,
				}
			};
			propertyDescriptors.Add(descriptor);
		}
	}
}
