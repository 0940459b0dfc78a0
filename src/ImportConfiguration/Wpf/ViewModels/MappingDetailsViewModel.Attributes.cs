using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
	/// <summary>
	/// The attribute lists of a mapping entry, read from the configuration.
	/// </summary>
	public partial class MappingDetailsViewModel
	{
		/// <summary>The entities whose attributes a mapping can target.</summary>
		private static readonly Entity[] _MappedEntities = { Entity.Part, Entity.Characteristic, Entity.Measurement, Entity.MeasurementValue };

		/// <summary>
		/// Builds the key-to-definition maps and one attribute list per entity, then shows the
		/// attributes of the entry's role with the entry's own attribute selected. A key the
		/// configuration does not know is listed as an invalid attribute, so it stays visible.
		/// </summary>
		private void InitializeAttributeKeys()
		{
			Configuration configuration = _Configuration ?? new Configuration();
			_AttrKeyDefMapForAllEntities = new Dictionary<UInt16, AbstractAttributeDefinition>();
			_AttrKeyDefMapForAttributeConcatenation = new Dictionary<UInt16, AbstractAttributeDefinition>();
			_EntityAttributesCollection = new Dictionary<Entity, ObservableCollection<AttributeViewModel>>();

			foreach (Entity entity in _MappedEntities)
			{
				var attributes = new ObservableCollection<AttributeViewModel>();
				foreach (AbstractAttributeDefinition definition in configuration.GetDefinitions(entity).OrderBy(d => d.Key))
				{
					_AttrKeyDefMapForAllEntities[definition.Key] = definition;
					_AttrKeyDefMapForAttributeConcatenation[definition.Key] = definition;
					attributes.Add(new AttributeViewModel(definition.Key, definition.Description ?? string.Empty));
				}
				_EntityAttributesCollection[entity] = attributes;
			}

			IList<Entity> entities = SelectedTargetTag == null ? new Entity[0] : StandardEntityRoles.RoleToEntityMapping[SelectedTargetTag];
			if (entities.Count == 0)
			{
				Attributes = new ObservableCollection<AttributeViewModel>();
				return;
			}

			// The entry's key is selected before UpdateAttributes, which keeps a selection it finds
			// in the role's list.
			AttributeViewModel current = entities.SelectMany(entity => _EntityAttributesCollection[entity]).FirstOrDefault(a => a.Key == _MappingEntry.AttributeKey);
			if (current == null)
			{
				current = new AttributeViewModel(_MappingEntry.AttributeKey, string.Empty, true);
				_EntityAttributesCollection[entities.First()].Insert(0, current);
			}

			_SelectedAttribute = current;
			UpdateAttributes();
			UpdatePropertiesForSelectedAttribute();
		}
	}
}
