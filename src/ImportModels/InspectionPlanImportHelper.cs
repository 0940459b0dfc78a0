using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels
{
	/// <summary>
	/// Helper methods for the import of inspection plans.
	/// </summary>
	public static class InspectionPlanImportHelper
	{
		/// <summary>
		/// This method browses all measurements paths and adds the missing intermediate nodes to the inspection plan. 
		/// This handles import datasets with already deleted intermediate plan level.
		/// </summary>
		/// <param name="paths">Path collection.</param>
		/// <param name="plan">Inspection plan.</param>
		public static void FillGaps( IEnumerable<PathInformation> paths, DataService.Rest.InspectionPlanCollection plan )
		{
			// this hashset is used to avoid unnecessary iterations, we've already processed each existing
			// part with all of its ancestors
			var processedParts = new HashSet<PathInformation>();

			foreach( var path in paths )
			{
				var childPath = path;
				// Each path is walked up towards the root and every missing ancestor is added, so
				// the plan is left without gaps.
				while( !PathInformation.IsNullOrRoot( childPath ) )
				{
					// only bind those paths that we haven't processed yet
					if( path.Type != InspectionPlanEntity.Part || !processedParts.Contains( path ) )
					{
						if( !plan.Contains( childPath ) )
						{
							InspectionPlanBase newEntity;
							if( childPath.Type == InspectionPlanEntity.Part )
							{
								newEntity = new InspectionPlanPart();
							}
							else
							{
								newEntity = new InspectionPlanCharacteristic();
							}
							newEntity.Path = childPath;
							newEntity.Uuid = Guid.NewGuid();
							plan.Add( newEntity );
						}
					}

					childPath = childPath.ParentPath;

					// Ancestors that are parts are recorded, so a later path to the same part can
					// skip its walk.
					if( childPath.Type == InspectionPlanEntity.Part )
					{
						processedParts.Add( childPath );
					}
				}
			}
		}

		/// <summary>
		/// Fills the missing catalogue attribute (which have a value with key 0) of an inspectionPlan with the "0" value of the correct catalogue.
		/// </summary>
		public static void FillCatalogueValues( WritableInspectionPlanModel plan, AbstractInspectionPlanModel baseModel, Configuration config, CatalogCollection catalogs )
		{
			var partAttributes = config.PartAttributes.OfType<CatalogAttributeDefinition>();
			var characteristicAttributes = config.CharacteristicAttributes.OfType<CatalogAttributeDefinition>();

			foreach( var planEntity in plan.EnumerateDescendants( PathInformation.Root, EnumerationMode.Breadth, false, false ) )
			{
				var attributeDefinitions = planEntity.Type == InspectionPlanEntity.Part ? partAttributes : characteristicAttributes;

				foreach( var attribute in attributeDefinitions )
				{
					// Only entities absent from the base model are filled, so values already
					// stored are never overwritten.
					if( planEntity[attribute.Key] == null && baseModel[planEntity.Path] == null )
					{
						// Key 0 is the catalogue entry used as default; when a catalogue has none,
						// the attribute stays empty.
						if( DataService.Rest.CatalogCollectionExtensions.GetCatalogueEntry( catalogs, attribute.Key, config, 0 ) is var catalogueEntry && catalogueEntry != null )
						{
							plan.SetAttributeValue( planEntity, attribute.Key, catalogueEntry );
						}
					}
				}
			}
		}

		/// <summary>
		/// Fills the missing catalogue attribute (which have a value with key 0) of a measurment with the "0" value of the correct catalogue.
		/// It checks for an empty value and not just a null because the import of the measurmentdata already fills missing values with an empty string.
		/// </summary>
		public static void FillCatalogueValues( DataMeasurement measurement, Configuration config, CatalogCollection catalogs )
		{
			var measurementAttributes = config.MeasurementAttributes.OfType<CatalogAttributeDefinition>();
			var characteristicAttributes = config.ValueAttributes.OfType<CatalogAttributeDefinition>();

			foreach( var attribute in measurementAttributes )
			{
				// An empty string counts as missing too, because the measurement import stores
				// empty strings for values it lacks.
				if( string.IsNullOrEmpty( measurement.GetAttributeValue( attribute.Key ) ) && DataService.Rest.CatalogCollectionExtensions.GetCatalogueEntry( catalogs, attribute.Key, config, 0 ) != null )
				{
					measurement.SetAttribute( attribute.Key, "0" );
				};
			}

			foreach( var characteristic in measurement.Characteristics )
			{
				foreach( var attribute in characteristicAttributes )
				{
					if( string.IsNullOrEmpty( characteristic.Value.GetAttributeValue( attribute.Key ) ) && DataService.Rest.CatalogCollectionExtensions.GetCatalogueEntry( catalogs, attribute.Key, config, 0 ) != null )
					{
						characteristic.Value.SetAttribute( attribute.Key, "0" );
					}
				}
			}
		}
	}
}
