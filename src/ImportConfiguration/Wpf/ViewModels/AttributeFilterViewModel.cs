/*
 * Edits which part and characteristic attributes are excluded from merging, for one or several
 * MergeOptions at once. Each configured attribute becomes a tri-state checkbox item: checked means
 * merged, unchecked means filtered, and null means the options disagree. The constructor folds
 * every MergeOptions into these states and into one tri-state flag for whether the filter applies
 * only to updates. ApplyChanges writes the states back to each MergeOptions and keeps each one's
 * own earlier setting wherever a state is mixed. Closing sends a CloseViewMessage whose flag tells
 * whether changes were applied.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
	public class AttributeFilterItemViewModel : GalaSoft.MvvmLight.ViewModelBase
	{
		private readonly AbstractAttributeDefinition _AttributeDefinition;
		/// <summary>
		/// Starts as true; null is the mixed state, set while several MergeOptions are folded
		/// together.
		/// </summary>
		private bool? _Checked = true;

		public AttributeFilterItemViewModel( AbstractAttributeDefinition attributeDefinition )
		{
			this._AttributeDefinition = attributeDefinition;
		}

		#region properties

		/// <summary>
		/// For key 12 and description Width this yields "(12) Width".
		/// </summary>
		public string DisplayString => $"({_AttributeDefinition.Key}) {_AttributeDefinition.Description}";

		public ushort Key => this._AttributeDefinition.Key;

		public bool? Checked
		{
			get => this._Checked;
			set
			{
				// Nullable Equals also handles null, so setting null twice raises no notification.
				if( value.Equals( this._Checked ) )
				{
					return;
				}

				this._Checked = value;

				RaisePropertyChanged( nameof( Checked ) );
			}
		}

		#endregion
	}

	public class AttributeFilterViewModel : Zenlelio.WELVIREL.PiWeb.UI.Mvvm.ViewModelBase
	{
		#region private fields

		private readonly List<MergeOptions> _MergeOptionsList;

		private readonly List<AttributeFilterItemViewModel> _PartViewModels;
		private readonly List<AttributeFilterItemViewModel> _CharacteristicViewModels;

		/// <summary>
		/// Holds the negation of MergeOptions.UseAttributeFilterForNewEntries, or null when the
		/// given options disagree.
		/// </summary>
		private bool? _UseAttributeFilterForUpdatesOnly;

		private bool _IsModifiable;

		#endregion

		#region commands

		/// <summary>
		/// Applying is offered only while IsModifiable is true; the check-all commands need at
		/// least one item in their list.
		/// </summary>
		public ICommand ApplyAndCloseCommand => new RelayCommand( this.ExecuteCommandApplyChangesAndClose, IsModifiableGetter );

		public ICommand CloseCommand => new RelayCommand( this.ExecuteCommandClose, false );

		public ICommand CheckAllPartsCommand => new RelayCommand( ExecuteCommandCheckAllParts, IsPartViewModelCountGreaterZero );

		public ICommand UnCheckAllPartsCommand => new RelayCommand( ExecuteCommandUnCheckAllParts, IsPartViewModelCountGreaterZero );

		public ICommand CheckAllCharacteristicsCommand => new RelayCommand( ExecuteCommandCheckAllCharacteristics, IsCharacteristicViewModelCountGreaterZero );

		public ICommand UnCheckAllCharacteristicsCommand => new RelayCommand( ExecuteCommandUnCheckAllCharacteristics, IsCharacteristicViewModelCountGreaterZero );

		#endregion

		#region properties

		public IMessenger Messenger => MessengerInstance;

		public IEnumerable<AttributeFilterItemViewModel> PartViewModels => this._PartViewModels;

		public IEnumerable<AttributeFilterItemViewModel> CharacteristicViewModels => this._CharacteristicViewModels;

		public bool? UseAttributeFilterForUpdatesOnly
		{
			get => this._UseAttributeFilterForUpdatesOnly;
			set
			{
				if( value.Equals( this._UseAttributeFilterForUpdatesOnly ) )
				{
					return;
				}

				this._UseAttributeFilterForUpdatesOnly = value;

				RaisePropertyChanged( nameof( UseAttributeFilterForUpdatesOnly ) );
			}
		}

		public bool IsModifiable
		{
			get => _IsModifiable;
			set
			{
				if( value.Equals( _IsModifiable ) )
				{
					return;
				}

				_IsModifiable = value;

				RaisePropertyChanged( nameof( IsModifiable ) );
			}
		}

		#endregion

		#region constructor & setup

		/// <summary>
		/// The parameterless form works on a default Configuration and a single default
		/// MergeOptions.
		/// </summary>
		public AttributeFilterViewModel( )
			: this( null, null )
		{
		}

		public AttributeFilterViewModel( Configuration configuration, IEnumerable<MergeOptions> mergeOptionsList )
		{
			configuration = configuration ?? new Configuration( );
			// The list is copied, but the MergeOptions objects inside it are the caller's, so
			// ApplyChanges changes them in place.
			this._MergeOptionsList = new( mergeOptionsList ?? new MergeOptions[]
			{
				new( )
			} );
			this._PartViewModels = configuration.PartAttributes.Select( att => new AttributeFilterItemViewModel( att ) ).ToList( );
			this._CharacteristicViewModels = configuration.CharacteristicAttributes.Select( att => new AttributeFilterItemViewModel( att ) ).ToList( );

			bool isFirst = true;

			// The first options set the starting states; each later one can only turn a state into
			// null, never back to true or false.
			foreach( MergeOptions mergeOptions in this._MergeOptionsList )
			{
				if( isFirst )
				{
					this.UseAttributeFilterForUpdatesOnly = !mergeOptions.UseAttributeFilterForNewEntries;
				}
				else if( this.UseAttributeFilterForUpdatesOnly.HasValue && this.UseAttributeFilterForUpdatesOnly.Value == mergeOptions.UseAttributeFilterForNewEntries )
				{
					// This is reached when this options' UseAttributeFilterForNewEntries differs
					// from the first one's, since the stored flag is its negation. Once null, the
					// flag stays null.
					this.UseAttributeFilterForUpdatesOnly = null;
				}

				foreach( AttributeFilterItemViewModel partViewModel in this._PartViewModels )
				{
					MarkItemCheckState( partViewModel, mergeOptions.GetCustomPartNonMergeAttributes( ), mergeOptions.PartAttributeMergeBehavior, isFirst );
				}

				foreach( AttributeFilterItemViewModel characteristicViewModel in this._CharacteristicViewModels )
				{
					MarkItemCheckState( characteristicViewModel, mergeOptions.GetCustomCharacteristicNonMergeAttributes( ), mergeOptions.CharacteristicAttributeMergeBehavior, isFirst );
				}

				isFirst = false;
			}
		}

		#endregion

		#region command mapping

		private void ExecuteCommandApplyChangesAndClose( )
		{
			ApplyChanges( );
			// ApplyChanges runs before the close message, and the true flag reports that changes
			// were written.
			Messenger.Send( new CloseViewMessage( true ) );
		}

		private void ExecuteCommandClose( )
		{
			Messenger.Send( new CloseViewMessage( false ) );
		}

		private void ExecuteCommandCheckAllParts( )
		{
			CheckItems( this._PartViewModels, true );
		}

		private void ExecuteCommandUnCheckAllParts( )
		{
			CheckItems( this._PartViewModels, false );
		}

		private void ExecuteCommandCheckAllCharacteristics( )
		{
			CheckItems( this._CharacteristicViewModels, true );
		}

		private void ExecuteCommandUnCheckAllCharacteristics( )
		{
			CheckItems( this._CharacteristicViewModels, false );
		}

		private bool IsModifiableGetter( )
		{
			return IsModifiable;
		}

		private bool IsPartViewModelCountGreaterZero( )
		{
			return this._PartViewModels.Count > 0;
		}

		private bool IsCharacteristicViewModelCountGreaterZero( )
		{
			return this._CharacteristicViewModels.Count > 0;
		}

		#endregion

		#region private methods

		/// <summary>
		/// An attribute counts as filtered for one MergeOptions when its behavior is not Minimal
		/// and its key is in the non-merge set. On the first pass, filtered items become false and
		/// the others keep their default true. On later passes, an item becomes null if it is
		/// filtered while true, or not filtered while false. Example: a key filtered in the first
		/// options but not the second goes to false, then to null.
		/// </summary>
		private static void MarkItemCheckState( AttributeFilterItemViewModel itemModel, IReadOnlyCollection<ushort> nonMergeAttributes, AttributeMergeBehavior mergeBehavior, bool isFirst )
		{
			if( mergeBehavior != AttributeMergeBehavior.Minimal && nonMergeAttributes.Contains( itemModel.Key ) )
			{
				if( isFirst )
				{
					itemModel.Checked = false;
				}
				else if( itemModel.Checked.HasValue && itemModel.Checked.Value )
				{
					itemModel.Checked = null;
				}
			}
			else if( !isFirst && itemModel.Checked.HasValue && !itemModel.Checked.Value )
			{
				itemModel.Checked = null;
			}
		}

		/// <summary>
		/// Sets every item to the same state, which also clears any mixed null state.
		/// </summary>
		private static void CheckItems( IEnumerable<AttributeFilterItemViewModel> viewModels, bool? checkState )
		{
			foreach( AttributeFilterItemViewModel itemModel in viewModels )
			{
				itemModel.Checked = checkState;
			}
		}

		private void ApplyChanges( )
		{
			// Each MergeOptions is written separately, so mixed items can keep that options' own
			// earlier setting.
			foreach( MergeOptions mergeOptions in this._MergeOptionsList )
			{
				// A null flag means the options disagreed, and each then keeps its own
				// UseAttributeFilterForNewEntries.
				if( this._UseAttributeFilterForUpdatesOnly.HasValue )
				{
					mergeOptions.UseAttributeFilterForNewEntries = !this._UseAttributeFilterForUpdatesOnly.Value;
				}

				// The previous non-merge set and behavior are read before
				// SetAttributeMergeBehavior overwrites them for this entity.
				HashSet<ushort> partAttributes = CreateAttributeFilter( this._PartViewModels, mergeOptions.GetCustomPartNonMergeAttributes( ), mergeOptions.PartAttributeMergeBehavior );
				// An empty filter becomes Minimal with no set; any key makes it
				// FilterCustomOrPaired with that set.
				mergeOptions.SetAttributeMergeBehavior( InspectionPlanEntity.Part, partAttributes.Count == 0 ? AttributeMergeBehavior.Minimal : AttributeMergeBehavior.FilterCustomOrPaired, partAttributes.Count == 0 ? null : partAttributes );

				HashSet<ushort> characteristicAttributes = CreateAttributeFilter( this._CharacteristicViewModels, mergeOptions.GetCustomCharacteristicNonMergeAttributes( ), mergeOptions.CharacteristicAttributeMergeBehavior );
				mergeOptions.SetAttributeMergeBehavior( InspectionPlanEntity.Characteristic, characteristicAttributes.Count == 0 ? AttributeMergeBehavior.Minimal : AttributeMergeBehavior.FilterCustomOrPaired, characteristicAttributes.Count == 0 ? null : characteristicAttributes );
			}
		}

		private static HashSet<ushort> CreateAttributeFilter( List<AttributeFilterItemViewModel> configAttributes, IReadOnlyCollection<ushort> lastFilteredAttributes, AttributeMergeBehavior lastMergeBehavior )
		{
			// Unchecked items are filtered for every MergeOptions.
			HashSet<ushort> attributeFilter = new( configAttributes.Where( item => item.Checked.HasValue && !item.Checked.Value ).Select( item => item.Key ) );

			foreach( AttributeFilterItemViewModel model in configAttributes )
			{
				// A mixed item stays filtered only where it was filtered before. Example: A
				// unchecked, B mixed and earlier filtered here, and C checked gives {A, B}; for
				// options where B was not filtered, the result is {A}.
				if( !model.Checked.HasValue && lastMergeBehavior != AttributeMergeBehavior.Minimal && lastFilteredAttributes.Contains( model.Key ) )
				{
					attributeFilter.Add( model.Key );
				}
			}

			return attributeFilter;
		}

		#endregion
	}
}
