/*
 * Pairs a column selection mode with its Value text to say which CSV column a definition reads.
 * Both properties carry localized names and editor attributes, so they appear as editable entries.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration
{
	public class ColumnConfiguration
	{
		/// <summary>
		/// The constructor stores both arguments as given, with no validation. A null or empty
		/// value is accepted, and Value is read according to SelectionType.
		/// </summary>
		public ColumnConfiguration( ColumnSelectionType selectionType, string value )
		{
			SelectionType = selectionType;
			Value = value;
		}

		[I18NName( "Prop.SelectionType", typeof( ColumnConfiguration ) )]
		[I18NDescription( "SelectionType", typeof( ColumnConfiguration ) )]
		[EditorProperty]
		[EnumPropertyMetadata( ResourceType = typeof( ColumnSelectionType ) )]
		public ColumnSelectionType SelectionType
		{
			get;
			set;
		}

		[I18NName( "Prop.Value", typeof( ColumnConfiguration ) )]
		[I18NDescription( "Value", typeof( ColumnConfiguration ) )]
		[EditorProperty]
		public string Value
		{
			get;
			set;
		}
	}
}
