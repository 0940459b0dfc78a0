/*
 * Holds a list of parser setting view models under one ParserSettingsGroupNames value, with a
 * localized display name. Flipping HasChangedSettings raises PropertyChanged, and groups sort by
 * their enum value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.ParserSettings
{
	public class ParserSettingGroup : List<object>, IComparable<ParserSettingGroup>, INotifyPropertyChanged
	{
		private bool _HasChangedSettings;

		public ParserSettingGroup( ParserSettingsGroupNames group )
		{
			this.Group = group;

			var enumConverter = new LocalizableEnumConverter( typeof( ParserSettingsGroupNames ) );
			// Computed once here, so GroupName does not change later.
			this.GroupName = enumConverter.ConvertToString( group );
		}

		public ParserSettingsGroupNames Group { get; private set; }
		public string GroupName { get; private set; }
		/// <summary>
		/// Unlike HasChangedSettings, changing this raises no PropertyChanged.
		/// </summary>
		public bool IsSelected { get; set; }

		public bool HasChangedSettings
		{
			get { return this._HasChangedSettings; }
			set
			{
				// Notify only on a real change, so setting the same value twice raises one event.
				if ( this._HasChangedSettings != value )
				{
					this._HasChangedSettings = value;
					this.OnPropertyChanged();
				}
			}
		}

		protected virtual void OnPropertyChanged( [CallerMemberName] string propertyName = null )
		{
			PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
		}

		public object FindViewModel( object viewModel )
		{
			// The operands are typed object, so this compares references rather than calling
			// Equals; it returns null if that instance is not in the group.
			return this.FirstOrDefault( currentModel => currentModel == viewModel );
		}

		public int CompareTo( ParserSettingGroup other )
		{
			// Compares the enum's underlying values, so a group with a lower value sorts first.
			if ( this.Group < other.Group )
				return -1;
			return this.Group == other.Group ? 0 : 1;
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
