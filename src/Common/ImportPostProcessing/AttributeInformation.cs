/*
 * Records one fallback write made by AttributeFallbackValuesHandler: the attribute key, the item
 * it was written to and that item's entity type. Its properties can only be set in the
 * constructor.
 */
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing
{
	#region

	#endregion

	public class AttributeInformation
	{
		#region Constructors and Destructors

		public AttributeInformation(ushort attributeKey, IAttributeItem attributeItem, Entity entity)
		{
			AttributeKey = attributeKey;
			AttributeItem = attributeItem;
			Entity = entity;
		}

		#endregion

		#region Public Properties

		public ushort AttributeKey { get; private set; }

		public IAttributeItem AttributeItem { get; private set; }

		public Entity Entity { get; private set; }

		#endregion
	}
}
