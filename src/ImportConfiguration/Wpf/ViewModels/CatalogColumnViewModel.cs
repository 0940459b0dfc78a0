/*
 * Holds a catalog column's mode, key and display name for lists, plus a flag that marks the column
 * as invalid.
 */
using System.Globalization;
using GalaSoft.MvvmLight;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
	public class CatalogColumnViewModel : ViewModelBase
	{
		#region constructor

		public CatalogColumnViewModel( CatalogColumnMode columnType, ushort key = 0, string description = "", bool isInvalidCatalogColumn = false )
		{
			this.CatalogColumnMode = columnType;
			this.Key = key;
			// Only attribute columns use the key in Name, either as "key - description" or as the
			// key alone. Other modes show the description as given, and the key plays no part in
			// Name.
			if( this.CatalogColumnMode == CatalogColumnMode.Attribute )
			{
				if( description.IsEmpty( ) )
				{
					this.Name = this.Key.ToString( CultureInfo.InvariantCulture );
				}
				else
				{
					this.Name = this.Key.ToString( CultureInfo.InvariantCulture ) + " - " + description;
				}
			}
			else
			{
				this.Name = description;
			}

			this.IsInvalidCatalogColumn = isInvalidCatalogColumn;
		}

		#endregion

		#region properties

		public CatalogColumnMode CatalogColumnMode { get; }
		public ushort Key { get; }
		public string Name { get; }
		public bool IsInvalidCatalogColumn { get; }

		#endregion
	}
}
