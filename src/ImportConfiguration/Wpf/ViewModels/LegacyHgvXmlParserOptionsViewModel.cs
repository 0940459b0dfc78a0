/*
 * Exposes the two boolean options of a LegacyHgvXmlFragment for binding and keeps the fragment and
 * the viewmodel's backing fields in step. Each setter writes the value into the fragment first and
 * then stores it locally through Set, so an edit in the view reaches the model directly.
 */
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
	/// <summary>
	/// Represents a legacy HGV XML parser options fragment viewmodel
	/// </summary>
	public class LegacyHgvXmlParserOptionsViewModel : ViewModelBase<LegacyHgvXmlFragment>
	{
		public LegacyHgvXmlParserOptionsViewModel( LegacyHgvXmlFragment model, IMessenger messenger = null ) :
			base( model, messenger )
		{
			// Assigning through the properties instead of the fields also writes the same values
			// back into the model, which leaves it unchanged but starts both sides in step.
			PrependParentCharacteristicNameOnChildren = model.PrependParentCharacteristicNameOnChildren;
			IgnoreCharacteristicsWithoutFeatureCharacteristics = model.IgnoreCharacteristicsWithoutFeatureCharacteristics;
		}

		private bool _PrependParentCharacteristicNameOnChildren;
		private bool _IgnoreCharacteristicsWithoutFeatureCharacteristics;

		public bool PrependParentCharacteristicNameOnChildren
		{
			get => _PrependParentCharacteristicNameOnChildren;
			set
			{
				Model.PrependParentCharacteristicNameOnChildren = value;
				Set( ref _PrependParentCharacteristicNameOnChildren, value, nameof( PrependParentCharacteristicNameOnChildren ) );
			}
		}

		public bool IgnoreCharacteristicsWithoutFeatureCharacteristics
		{
			get => _IgnoreCharacteristicsWithoutFeatureCharacteristics;
			set
			{
				Model.IgnoreCharacteristicsWithoutFeatureCharacteristics = value;
				Set( ref _IgnoreCharacteristicsWithoutFeatureCharacteristics, value, nameof( IgnoreCharacteristicsWithoutFeatureCharacteristics ) );
			}
		}
	}
}
