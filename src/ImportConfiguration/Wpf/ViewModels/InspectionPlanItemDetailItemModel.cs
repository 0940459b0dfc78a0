using System.Diagnostics.CodeAnalysis;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
	/// <summary>
	/// Represents an inspection plan entity viewmodel
	/// </summary>
	[SuppressMessage( "Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "We like this!" )]
	public class InspectionPlanItemDetailItemModel : ViewModelBase
	{
		/// <summary>
		/// Model of the  inspection plan item detail item view model
		/// </summary>
		/// <param name="attributeKey">Attribute key</param>
		/// <param name="attributeDescription">Attribute description</param>
		/// <param name="attributeValue">Attribute value</param>
		public InspectionPlanItemDetailItemModel( string attributeKey, string attributeDescription, string attributeValue )
		{
			// Assignment goes through the setters, so each one raises a change notification,
			// though no view is bound during construction.
			AttributeDescription = attributeDescription;
			AttributeKey = attributeKey;
			AttributeValue = attributeValue;
		}

		private string _AttributeKey;
		private string _AttributeDescription;
		private string _AttributeValue;
		private bool _IsImportEntity;

		/// <summary>
		///	attribute key
		/// </summary>
		public string AttributeKey
		{
			get => _AttributeKey;
			set => Set( ref _AttributeKey, value, nameof( AttributeKey ) );
		}

		/// <summary>
		/// attribute description
		/// </summary>
		public string AttributeDescription
		{
			get => _AttributeDescription;
			set => Set( ref _AttributeDescription, value, nameof( AttributeDescription ) );
		}

		/// <summary>
		/// attribute value
		/// </summary>
		public string AttributeValue
		{
			get => _AttributeValue;
			set => Set( ref _AttributeValue, value, nameof( AttributeValue ) );
		}

		/// <summary>
		/// attribute is equivalent to attribute from import
		/// </summary>
		public bool IsImportEntity
		{
			get => _IsImportEntity;
			// This is not set by the constructor, so it defaults to false. Only the import pass
			// sets it after construction.
			set => Set( ref _IsImportEntity, value, nameof( IsImportEntity ) );
		}
	}
}
