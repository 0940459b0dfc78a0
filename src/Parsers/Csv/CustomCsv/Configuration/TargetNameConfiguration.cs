/*
 * Sets how a column's target name is chosen: a NameType plus an optional fixed text, which
 * defaults to null. Both properties are exposed as editor entries.
 */
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration
{
	public class TargetNameConfiguration
	{
		public TargetNameConfiguration( NameType type, string fixedValue = null )
		{
			Type = type;
			FixedValue = fixedValue;
		}

		[EditorProperty]
		[EnumPropertyMetadata( ResourceType = typeof( NameType ) )]
		public NameType Type
		{
			get;
			set;
		}

		[EditorProperty]
		public string FixedValue
		{
			get;
			set;
		}
	}
}
