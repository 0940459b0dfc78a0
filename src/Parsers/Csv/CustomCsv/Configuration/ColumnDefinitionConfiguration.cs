/*
 * Describes one column of a custom CSV layout: which column to read, what it maps to, where the
 * header row is and whether it forms part of the measurement key. Its two constructors fill in
 * defaults that depend on the column definition type. AdjustProperties then uses the same type and
 * the basic layout to show, hide and relabel editor entries. The editor shows entries by Position:
 * attribute types at 1, column at 2, target name at 3, header row at 4 and measurement key at 6.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration
{
	public class ColumnDefinitionConfiguration : IPropertyAdjust
	{
		/// <summary>
		/// Newtonsoft.Json uses this constructor when deserializing. A missing header row becomes
		/// the Default type, and a missing measurement key becomes false. This constructor never
		/// creates ColumnCharacteristicNameConfiguration, so that property is left to any later
		/// assignment through its setter.
		/// </summary>
		[JsonConstructor]
		public ColumnDefinitionConfiguration( BasicCsvLayout basicCsvLayout,
											ColumnDefinitionType columnDefinitionType,
											ColumnConfiguration columnConfiguration,
											TargetNameConfiguration targetNameConfiguration,
											ColumnHeaderRowConfiguration columnHeaderRowConfiguration = null,
											MeasurementKeyConfiguration measurementKeyConfiguration = null )
		{
			BasicCsvLayout = basicCsvLayout;
			ColumnDefinitionType = columnDefinitionType;
			Column = columnConfiguration;
			TargetName = targetNameConfiguration;
			ColumnHeaderRow = columnHeaderRowConfiguration ?? new ColumnHeaderRowConfiguration( ColumnHeaderRowType.Default );
			MeasurementKey = measurementKeyConfiguration ?? new MeasurementKeyConfiguration( false );
			// Only Attribute definitions get a preset attribute type list; for any other type the
			// list stays null.
			if ( ColumnDefinitionType == ColumnDefinitionType.Attribute )
			{
				InitAttributTypes();
			}
		}

		/// <summary>
		/// Used when creating a definition in code rather than from JSON. The target name is always
		/// fixed to "Name" and the column is not part of the measurement key, whatever is passed
		/// in.
		/// </summary>
		public ColumnDefinitionConfiguration( BasicCsvLayout basicCsvLayout,
											ColumnDefinitionType columnDefinitionType,
											ColumnConfiguration columnConfiguration,
											ColumnHeaderRowConfiguration columnHeaderRowConfiguration = null)
		{
			BasicCsvLayout = basicCsvLayout;
			ColumnDefinitionType = columnDefinitionType;
			Column = columnConfiguration;
			ColumnHeaderRow = columnHeaderRowConfiguration ?? new ColumnHeaderRowConfiguration( ColumnHeaderRowType.Default );
			TargetName = new TargetNameConfiguration( NameType.FixedValue, "Name" );
			MeasurementKey = new MeasurementKeyConfiguration( false );
			// Only CharacteristicName definitions get a characteristic name configuration, created
			// with the Characteristic type, false and an empty string; for other types it stays
			// null.
			if (ColumnDefinitionType == ColumnDefinitionType.CharacteristicName)
			{
				ColumnCharacteristicNameConfiguration = new ColumnCharacteristicNameConfiguration(ColumnCharacteristicNameType.Characteristic, false, "");
			}
			if (ColumnDefinitionType == ColumnDefinitionType.Attribute)
			{
				InitAttributTypes();
			}
		}

		public BasicCsvLayout BasicCsvLayout { get; set; }

		public ColumnDefinitionType ColumnDefinitionType { get; set; }

		[I18NName( "Prop.Column", typeof( ColumnDefinitionConfiguration ) )]
		[I18NDescription( "Column", typeof( ColumnDefinitionConfiguration ) )]
		[I18NCategory( "General", typeof( WellKnownCategories ) )]
		[EditorProperty( RefreshEditorOnChange = true, PresenterType = typeof( ColumnConfigurationPropertyViewModel ), Position = 2 )]
		public ColumnConfiguration Column
		{
			get;
			set;
		}

		[I18NName( "Prop.TargetNameVar", typeof( ColumnDefinitionConfiguration ) )]
		[I18NDescription( "TargetNameVar", typeof( ColumnDefinitionConfiguration ) )]
		[I18NCategory( "General", typeof( WellKnownCategories ) )]
		[EditorProperty( RefreshEditorOnChange = true, PresenterType = typeof( TargetNameConfigurationPropertyViewModel ), Position = 3 )]
		public TargetNameConfiguration TargetName
		{
			get;
			set;
		}

		[I18NName( "Prop.ColumnHeaderRow", typeof( ColumnDefinitionConfiguration ) )]
		[I18NDescription( "ColumnHeaderRow", typeof( ColumnDefinitionConfiguration ) )]
		[I18NCategory( "Misc", typeof( WellKnownCategories ) )]
		[EditorProperty( PresenterType = typeof( HeaderRowPropertyViewModel ) , Position = 4 )]
		public ColumnHeaderRowConfiguration ColumnHeaderRow
		{
			get;
			set;
		}

		[I18NName( "Prop.MeasurementKey", typeof( ColumnDefinitionConfiguration ) )]
		[I18NDescription( "MeasurementKey", typeof( ColumnDefinitionConfiguration ) )]
		[I18NCategory( "Misc", typeof( WellKnownCategories ) )]
		[EditorProperty( EntryType = EditorPropertyEntryType.CompositeEditorProperty )]
		[CompositeEditorProperty( new string[] { nameof( MeasurementKey ) + "." + nameof( MeasurementKey.IsMeasurementKey ), nameof( MeasurementKey ) + ".ColumnDataType" }, Position = 6, GroupProperty = nameof( MeasurementKey.IsMeasurementKey ), CanCollapseChildren = false )]
		public MeasurementKeyConfiguration MeasurementKey
		{
			get;
			set;
		}

		/// <summary>
		/// Set only by the code-path constructor for CharacteristicName definitions; for other
		/// definitions it stays null unless assigned.
		/// </summary>
		[I18NCategory( "Misc", typeof( WellKnownCategories ) )]
		[EditorProperty( EntryType = EditorPropertyEntryType.CompositeEditorProperty)]
		public ColumnCharacteristicNameConfiguration ColumnCharacteristicNameConfiguration
		{
			get;
			set;
		}

		[I18NName("Prop.AttributeType", typeof(ColumnDefinitionConfiguration))]
		[I18NDescription("AttributeType", typeof(ColumnDefinitionConfiguration))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty(RefreshEditorOnChange = true, PresenterType = typeof(ColumnAttributeTypePropertyViewModel), Position = 1)]
		public List<ColumnAttributeType> ColumnAttributeTypes
		{
			get;
			set;
		}


		/// <summary>
		/// Replaces the list with a single entry picked from the layout. OneMeasuredValuePerRow
		/// gives CharacteristicAttribute, OneMeasurementPerRow gives MeasurementAttribute, and any
		/// other layout leaves the list empty.
		/// </summary>
		private void InitAttributTypes()
		{
			ColumnAttributeTypes = new List<ColumnAttributeType>();
			if (BasicCsvLayout == BasicCsvLayout.OneMeasuredValuePerRow)
			{
				ColumnAttributeTypes.Add(ColumnAttributeType.CharacteristicAttribute);
			}
			else if (BasicCsvLayout == BasicCsvLayout.OneMeasurementPerRow)
			{
				ColumnAttributeTypes.Add(ColumnAttributeType.MeasurementAttribute);
			}
		}

		public void AdjustProperties( DescriptorCollection<PropertyDescriptor> propertyDescriptors )
		{
			// For example, an Attribute column under OneMeasuredValuePerRow shows its attribute
			// types, but the same column under OneMeasurementPerRow hides them. The measurement
			// key entry below uses the same test.
			propertyDescriptors[nameof( ColumnAttributeTypes)].IsVisible = ColumnDefinitionType == ColumnDefinitionType.Attribute & BasicCsvLayout == BasicCsvLayout.OneMeasuredValuePerRow;
			propertyDescriptors[nameof( MeasurementKey )].IsVisible = ColumnDefinitionType == ColumnDefinitionType.Attribute & BasicCsvLayout == BasicCsvLayout.OneMeasuredValuePerRow;
			// The target name is shown for every Attribute column, and for a MeasuredValue column
			// only when the layout is OneMeasurementPerRow.
			propertyDescriptors[nameof( TargetName )].IsVisible = ColumnDefinitionType == ColumnDefinitionType.Attribute || ( ColumnDefinitionType == ColumnDefinitionType.MeasuredValue && BasicCsvLayout == BasicCsvLayout.OneMeasurementPerRow );
			// This relies on the TargetName and Column visibility already being set, so it must
			// run after the line above. Because && binds before ||, TargetName.Type and
			// Column.SelectionType are read only when their entry is visible. For example, a
			// visible target name of type HeaderRowCellContent shows the header row entry even if
			// the column selection is not HeaderRowCellContent.
			propertyDescriptors[nameof( ColumnHeaderRow )].IsVisible = propertyDescriptors[nameof( TargetName )].IsVisible && TargetName.Type == NameType.HeaderRowCellContent || propertyDescriptors[nameof( Column )].IsVisible && Column.SelectionType == ColumnSelectionType.HeaderRowCellContent;

			// Relabels the target name entry from the "TargetNameChar" resources in exactly the
			// case where a MeasuredValue column is shown under OneMeasurementPerRow. Every other
			// case uses the "TargetNameVar" resources, so the label is reset each time properties
			// are adjusted.
			if ( ColumnDefinitionType == ColumnDefinitionType.MeasuredValue && BasicCsvLayout == BasicCsvLayout.OneMeasurementPerRow )
			{
				propertyDescriptors[nameof( TargetName )].Name = ResourceHelper.Get<ColumnDefinitionConfiguration>( "Prop.TargetNameChar" );
				propertyDescriptors[nameof( TargetName )].Description = ResourceHelper.Get<ColumnDefinitionConfiguration>( "TargetNameChar" );
			}
			else
			{
				propertyDescriptors[nameof( TargetName )].Name = ResourceHelper.Get<ColumnDefinitionConfiguration>( "Prop.TargetNameVar" );
				propertyDescriptors[nameof( TargetName )].Description = ResourceHelper.Get<ColumnDefinitionConfiguration>( "TargetNameVar" );
			}
			if ( ColumnDefinitionType == ColumnDefinitionType.Attribute )
			{
				// The attribute type entry is connected through a connector that wraps this whole
				// configuration instead of the list value. The lambda ignores its connector and
				// descriptor arguments.
				propertyDescriptors[nameof( ColumnAttributeTypes )].CustomConnectProperties = ( connector, descriptor ) =>
				{
					return new ObjectWrapperPropertyConnector<ColumnDefinitionConfiguration>( this );
				};
			}
		}
	}
}
