/*
 * Picks which row of the file holds a column's header. Only when the type is Custom does the row
 * number entry become visible in the editor.
 */
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration
{
	public class ColumnHeaderRowConfiguration : IPropertyAdjust
	{
		/// <summary>
		/// The row number defaults to 1 and is stored even when the type is not Custom. In that
		/// case it is only hidden, not cleared.
		/// </summary>
		public ColumnHeaderRowConfiguration( ColumnHeaderRowType type, int customRowNumber = 1 )
		{
			Type = type;
			CustomRowNumber = customRowNumber;
		}

		[EditorProperty( RefreshEditorOnChange = true)]
		[EnumPropertyMetadata( ResourceType = typeof( ColumnHeaderRowType ) )]
		public ColumnHeaderRowType Type
		{
			get;
			set;
		}

		/// <summary>
		/// The editor allows 0 and up in steps of 1, but the constructor and setter do not enforce
		/// this.
		/// </summary>
		[EditorProperty]
		[NumericPropertyMetadata( MinValue = 0, Step = 1 )]
		public int CustomRowNumber
		{
			get;
			set;
		}

		public void AdjustProperties( DescriptorCollection<PropertyDescriptor> propertyDescriptors )
		{
			propertyDescriptors[nameof( CustomRowNumber )].IsVisible = Type == ColumnHeaderRowType.Custom;
		}
	}
}
