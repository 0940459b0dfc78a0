/*
 * Names the roles a tree item can have and maps them to the PiWeb entity types that may carry
 * them, in both directions. The two multi-dictionaries list the same pairs from opposite sides.
 * Group is the one role that belongs to both Part and Characteristic, and it appears under both
 * entities in the reverse map. All other roles map to exactly one entity.
 */
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportData
{
	public static class StandardEntityRoles
	{
		public const string FeatureCharacteristic = "FeatureCharacteristic";
		public const string Feature = "Feature";
		public const string Group = "Group";
		public const string CharacteristicGroup = "CharacteristicGroup";
		public const string CharacteristicLeaf = "CharacteristicLeaf";
		public const string ParentCharacteristic = "ParentCharacteristic";
		public const string Part = "Part";
		public const string Characteristic = "Characteristic";
		public const string Measurement = "Measurement";
		public const string MeasurementValue = "MeasurementValue";

		/// <summary>
		/// Looking up a role gives every entity that may carry it. For example, Group gives Part
		/// and Characteristic, while Feature gives only Characteristic.
		/// </summary>
		public static MultiDictionary<string, Entity> RoleToEntityMapping = new MultiDictionary<string, Entity>
		{
			{FeatureCharacteristic, Entity.Characteristic},
			{Feature, Entity.Characteristic},
			{Group, Entity.Part},
			{Group, Entity.Characteristic},
			{CharacteristicGroup, Entity.Characteristic},
			{CharacteristicLeaf, Entity.Characteristic},
			{Part, Entity.Part},
			{Characteristic, Entity.Characteristic},
			{Measurement, Entity.Measurement},
			{MeasurementValue, Entity.MeasurementValue},
			{ParentCharacteristic, Entity.Characteristic}
		};

		/// <summary>
		/// Looking up an entity gives every role it may carry. Characteristic lists seven roles,
		/// Part two, and Measurement and MeasurementValue one each.
		/// </summary>
		public static MultiDictionary<Entity, string> EntityToRolesMapping = new MultiDictionary<Entity, string>
		{
			{Entity.Part, Part},
			{Entity.Part, Group},
			{Entity.Characteristic, Characteristic},
			{Entity.Characteristic, Group},
			{Entity.Characteristic, CharacteristicGroup},
			{Entity.Characteristic, CharacteristicLeaf},
			{Entity.Characteristic, Feature},
			{Entity.Characteristic, FeatureCharacteristic},
			{Entity.Characteristic, ParentCharacteristic},
			{Entity.Measurement, Measurement},
			{Entity.MeasurementValue, MeasurementValue}
		};
	}
}
