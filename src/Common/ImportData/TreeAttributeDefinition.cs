/*
 * Describes one attribute definition (key, identifier, description, data type and entity) and
 * reads or writes it as XML elements named after its properties.
 */
using System.Diagnostics;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportData
{
	[DebuggerDisplay("[{Identifier}] {Key} - {Description} - {DataType}")]
	public sealed class TreeAttributeDefinition : ISerializable
	{
		public TreeAttributeDefinition(int key, string identifier, string description, AttributeType dataType, Entity entity)
		{
			Key = key;
			Entity = entity;
			Description = description;
			Identifier = identifier;
			DataType = dataType;
		}

		/// <summary>
		/// The parameterless constructor fills every field with a fixed default. A deserializer
		/// built this way keeps these values for any element that is missing from the input.
		/// </summary>
		public TreeAttributeDefinition()
		{
			Key = 63065;
			Identifier = "SomeAttribute";
			Description = "Some Attribute";
			DataType = AttributeType.AlphaNumeric;
			Entity = Entity.Part;
		}

		public int Key { get; set; }
		public string Description { get; set; }
		public string Identifier { get; set; }
		public AttributeType DataType { get; set; }
		public Entity Entity { get; set; }

		/// <summary>
		/// Writes five elements named by nameof. Deserialize matches the same names, so renaming a
		/// property changes the element name on both sides.
		/// </summary>
		public void Serialize(IWritableNode node)
		{
			node.WriteIntegerElement(nameof(Key), Key);
			node.WriteStringElement(nameof(Description), Description);
			node.WriteStringElement(nameof(Identifier), Identifier);
			node.WriteEnumElement(nameof(DataType), DataType);
			node.WriteEnumElement(nameof(Entity), Entity);
		}

		/// <summary>
		/// Handles one child element per call, chosen by its name. It returns false for any unknown
		/// name so the caller can skip that element, and it leaves the other properties untouched.
		/// </summary>
		public bool Deserialize(IReadableNode node)
		{
			switch (node.Name)
			{
				case nameof(Key):
					Key = node.ReadIntegerElement();
					return true;
				case nameof(Description):
					Description = node.ReadStringElement();
					return true;
				case nameof(Identifier):
					Identifier = node.ReadStringElement();
					return true;
				case nameof(DataType):
					DataType = node.ReadEnumElement<AttributeType>();
					return true;
				case nameof(Entity):
					Entity = node.ReadEnumElement<Entity>();
					return true;
				default:
					return false;
			}
		}
	}
}
