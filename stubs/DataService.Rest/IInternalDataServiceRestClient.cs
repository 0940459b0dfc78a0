// Stand-in for the maker's data-service REST client (top-level namespace DataService.Rest): the calls the code and the
// inspection-plan models make on the database server. The stand-in server (StandInServer) implements it.
namespace DataService.Rest {
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	/// <summary>
	/// Client of the data service. Reads return copies; writes fail (faulted task) on unknown Uuids, taken paths or
	/// attribute keys the configuration does not define for the entity.
	/// - Parts: GetParts(path, uuids, depth, selector): with uuids, those parts; else the parts at or below path (null = root)
	///   at most depth levels deeper (depth 0 = the part itself, default 1). Create assigns a Uuid when empty. Update finds
	///   by Uuid; a changed path moves the subtree. Delete removes the subtree with its measurements and raw data.
	/// - Characteristics: GetCharacteristics(partPath, depth, selector): the characteristics of that part (not of sub-parts),
	///   at most depth characteristic levels deep (null = all). Create/Update/Delete as for parts.
	/// - Measurements: GetMeasurements/GetMeasurementValues(partPath, uuids, deep): of the part (deep: with sub-parts) or by
	///   Uuid; without or with values (DataCharacteristic.Path is filled). Values refer to characteristics by Uuid (or by
	///   Path when Uuid is empty). Create assigns Uuids when empty; Update replaces attributes and values.
	/// - Configuration and catalogs: read, create, update, delete.
	/// </summary>
	public interface IInternalDataServiceRestClient {
		Task<IEnumerable<InspectionPlanPart>> GetParts(PathInformation partPath = null, Guid[] partUuids = null, ushort? depth = null, AttributeSelector requestedPartAttributes = null);
		Task CreateParts(IEnumerable<InspectionPlanPart> parts);
		Task UpdateParts(IEnumerable<InspectionPlanPart> parts);
		Task DeleteParts(PathInformation partPath);
		Task DeletePartsByUuids(Guid[] partUuids);

		Task<IEnumerable<InspectionPlanCharacteristic>> GetCharacteristics(PathInformation partPath = null, ushort? depth = null, AttributeSelector requestedCharacteristicAttributes = null);
		Task CreateCharacteristics(IEnumerable<InspectionPlanCharacteristic> characteristics);
		Task UpdateCharacteristics(IEnumerable<InspectionPlanCharacteristic> characteristics);
		Task DeleteCharacteristics(PathInformation characteristicPath);
		Task DeleteCharacteristicsByUuids(Guid[] characteristicUuids);

		Task<IEnumerable<DataMeasurement>> GetMeasurements(PathInformation partPath = null, Guid[] measurementUuids = null, bool deep = false);
		Task<IEnumerable<DataMeasurement>> GetMeasurementValues(PathInformation partPath = null, Guid[] measurementUuids = null, bool deep = false);
		Task CreateMeasurementValues(IEnumerable<DataMeasurement> measurements);
		Task UpdateMeasurementValues(IEnumerable<DataMeasurement> measurements);
		Task DeleteMeasurements(Guid[] measurementUuids);

		Task<Configuration> GetConfiguration();
		Task CreateAttributeDefinitions(Entity entity, IEnumerable<AbstractAttributeDefinition> definitions);
		Task UpdateAttributeDefinitions(Entity entity, IEnumerable<AbstractAttributeDefinition> definitions);
		Task DeleteAttributeDefinitions(Entity entity, ushort[] keys);

		Task<CatalogCollection> GetAllCatalogs();
		Task CreateCatalogs(IEnumerable<Catalog> catalogs);
		Task UpdateCatalogs(IEnumerable<Catalog> catalogs);
		Task DeleteCatalogs(Guid[] catalogUuids);
		Task CreateCatalogEntries(Guid catalogUuid, IEnumerable<CatalogEntry> entries);
		Task DeleteCatalogEntries(Guid catalogUuid, short[] entryKeys);
	}
}
