using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
	/// <summary>
	/// Represents an inspection plan detail viewmodel
	/// </summary>
	[SuppressMessage( "ReSharper", "PossibleNullReferenceException" )]
	[SuppressMessage( "Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
		Justification = "Maybe we can separate this class..." )]
	[SuppressMessage( "Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "We like this!" )]
	public class InspectionPlanItemDetailModel : ViewModelBase
	{
		private List<InspectionPlanItemDetailItemModel> _Items;
		private InspectionPlanItemDetailItemModel _InspectionPlanItemDetailItemModel;
		private string _Title;

		/// <summary>
		/// Model of the viewmodel for ip entity details
		/// </summary>
		/// <param name="configuration">ip qdb configuration</param>
		/// <param name="entity">ip entity</param>
		/// <param name="importConfiguration">import configuration model</param>
		/// <param name="importEntity">import entity model</param>
		/// <exception cref="T:System.ArgumentNullException"> <paramref name="configuration" /> is null.</exception>
		/// <exception cref="T:System.ArgumentNullException"> <paramref name="entity" /> is null.</exception>
		/// <exception cref="T:System.ArgumentException">
		///	<paramref name="entity" /> has attributes whose key is not defined in <paramref name="configuration" />.
		/// </exception>
		public InspectionPlanItemDetailModel( Configuration configuration, IInspectionPlanEntity entity,
			Configuration importConfiguration, InspectionPlanBase importEntity )
		{
			// Items must exist before the attribute helpers run, because both append to this list.
			Title = ResourceHelper.Format<InspectionPlanItemDetailModel>( nameof( Title ), entity.Path.ToString() );
			Items = new List<InspectionPlanItemDetailItemModel>();
			// Stored attributes go first, and their keys are collected so the import pass can skip
			// any attribute that the entity already has.
			var alreadyProcessed = AddEntityAttributes( entity, configuration );
			// The import lookup is built from the entity's own type, so a part reads part
			// definitions and anything else reads characteristic definitions.
			var config = CreateConfigDefinitions( entity, importConfiguration );
			// Import attributes are appended after the stored ones and flagged, so each group
			// stays sorted by key while stored values come first.
			AddImportEntityAttributes( importEntity, alreadyProcessed, config );
		}

		/// <summary>
		/// qdb attributes of the selected entity
		/// </summary>
		public List<InspectionPlanItemDetailItemModel> Items
		{
			get => _Items;
			set => Set( ref _Items, value, nameof( Items ) );
		}

		/// <summary>
		/// indicates whether attributes exist or not
		/// </summary>
		public bool HasItems => Items.Any();

		/// <summary>
		/// selected item in the items list
		/// </summary>
		public InspectionPlanItemDetailItemModel SelectedItem
		{
			get => _InspectionPlanItemDetailItemModel;
			set => Set( ref _InspectionPlanItemDetailItemModel, value, nameof( SelectedItem ) );
		}

		/// <summary>
		/// title of the viewmodel
		/// </summary>
		public string Title
		{
			get => _Title;
			set => Set( ref _Title, value, nameof( Title ) );
		}

		private HashSet<int>
			AddEntityAttributes( IInspectionPlanEntity entity, Configuration configuration )
		{
			var alreadyProcessed = new HashSet<int>();

			// The order is by key, so the list is stable no matter how the entity holds its
			// attributes.
			foreach( var attribute in entity.GetAllAttributes().OrderBy( att => att.Key ) )
			{
				alreadyProcessed.Add( attribute.Key );
				// GetDefinition is called for every stored key, so a key that the configuration
				// does not define fails here rather than being skipped.
				var itemDetailModel = new InspectionPlanItemDetailItemModel(
					attribute.Key.ToString( CultureInfo.CurrentCulture ),
					configuration.GetDefinition( attribute.Key ).Description,
					Convert.ToString( attribute.Value, CultureInfo.CurrentCulture ) );
				Items.Add( itemDetailModel );
			}

			return alreadyProcessed;
		}

		private static Dictionary<int, string> CreateConfigDefinitions( IInspectionPlanEntity entity,
			Configuration importConfiguration )
		{
			Dictionary<int, string> config = new Dictionary<int, string>();
			var definitionList = ( entity.Type == InspectionPlanEntity.Part )
				? importConfiguration.PartAttributes
				: importConfiguration.CharacteristicAttributes;
			foreach( var definition in definitionList )
			{
				// The indexer overwrites, so with a duplicate key the later definition's
				// description wins instead of throwing.
				config[ (int) definition.Key ] = definition.Description;
			}

			return config;
		}

		private void AddImportEntityAttributes( InspectionPlanBase importEntity, ISet<int> alreadyProcessed, IDictionary<int, string> config )
		{
			// A null import entity leaves only the stored attributes in the list.
			if( importEntity == null )
				return;

			foreach( var attribute in importEntity.Attributes.OrderBy( att => att.Key ) )
			{
				// A key already shown from the stored entity is never listed twice, even if the
				// import holds another value for it.
				if( alreadyProcessed.Contains( attribute.Key ) ) continue;
				// If the import configuration has no definition for a key, the key number itself
				// is used as the description, for example 1002 shows as "1002".
				if( !config.TryGetValue( attribute.Key, out var description ) ) description = attribute.Key.ToString(CultureInfo.InvariantCulture);
				var itemDetailModel = new InspectionPlanItemDetailItemModel(
					attribute.Key.ToString( CultureInfo.CurrentCulture ),
					description,
					attribute.Value.ToString( CultureInfo.CurrentCulture ) ) {IsImportEntity = true};
				Items.Add( itemDetailModel );
			}
		}
	}
}
