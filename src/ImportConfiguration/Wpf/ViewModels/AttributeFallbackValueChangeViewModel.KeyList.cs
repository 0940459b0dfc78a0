using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
	/// <summary>
	/// The attribute list of the fallback value editor, read from the configuration.
	/// </summary>
	internal partial class AttributeFallbackValueChangeViewModel
	{
		/// <summary>
		/// Lists the part, characteristic and measurement attributes, the entities fallback values
		/// are applied to, and selects the one with the value's key.
		/// </summary>
		private void InitializeKeyList()
		{
			Configuration configuration = _AttributeFallbackValue.Configuration ?? new Configuration();
			_AttributesDefinitions = new Dictionary<ushort, AbstractAttributeDefinition>();
			_Attributes = new ObservableCollection<AttributeViewModel>();

			IEnumerable<AbstractAttributeDefinition> definitions = configuration.PartAttributes
				.Concat(configuration.CharacteristicAttributes)
				.Concat(configuration.MeasurementAttributes)
				.OrderBy(definition => definition.Key);
			foreach (AbstractAttributeDefinition definition in definitions)
			{
				if (_AttributesDefinitions.ContainsKey(definition.Key))
					continue;
				_AttributesDefinitions.Add(definition.Key, definition);
				_Attributes.Add(new AttributeViewModel(definition.Key, definition.Description ?? string.Empty));
			}

			_SelectedAttribute = _Attributes.FirstOrDefault(MatchesSelectedKey);
		}
	}
}
