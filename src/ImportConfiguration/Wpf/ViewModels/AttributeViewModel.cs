/*
 * Holds an attribute key and its display name for lists, along with a flag that marks the
 * attribute as invalid.
 */
using System.Globalization;
using GalaSoft.MvvmLight;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
	public class AttributeViewModel : ViewModelBase
	{
		#region constructor

		public AttributeViewModel( ushort key, string description = "", bool isInvalidAttribute = false )
		{
			this.Key = key;
			// Name is the key in invariant culture, followed by " - " and the description when
			// there is one; key 4 with Width gives "4 - Width".
			if( description.IsEmpty( ) )
			{
				this.Name = this.Key.ToString( CultureInfo.InvariantCulture );
			}
			else
			{
				this.Name = this.Key.ToString( CultureInfo.InvariantCulture ) + " - " + description;
			}

			this.IsInvalidAttribute = isInvalidAttribute;
		}

		#endregion

		#region properties

		public ushort Key { get; }
		public string Name { get; }
		public bool IsInvalidAttribute { get; }

		#endregion
	}
}
