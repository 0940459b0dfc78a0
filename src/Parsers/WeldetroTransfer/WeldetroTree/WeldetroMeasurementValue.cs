using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree
{
	/// <summary>
	/// A measurement value contains the attributes for a single characteristic.
	/// </summary>
	public class WeldetroMeasurementValue : IWeldetroAttributeItem
	{
		/// <summary>
		/// A list instead of a dictionary keeps attributes in first-set order; lookups are linear,
		/// which stays cheap for a few keys.
		/// </summary>
		private readonly List<KeyValuePair<ushort, GeneralToken<string>>> _AttributeTemplates = new List<KeyValuePair<ushort, GeneralToken<string>>>();

		/// <summary>
		/// Initializes a new instance of the WeldetroMeasurementValue class.
		/// </summary>
		public WeldetroMeasurementValue()
		{
			_AttributeTemplates.Capacity = 10;
		}

		/// <summary>
		/// Set the attribute with the specified key in this collection
		/// </summary>
		public void SetAttribute(ushort key, GeneralToken<string> measurementValueAttribute)
		{
			var value = new KeyValuePair<ushort, GeneralToken<string>>(key, measurementValueAttribute);
			// Setting an existing key overwrites it in place and keeps its position, so keys stay
			// unique.
			var index = _AttributeTemplates.FindIndex(template => template.Key == key);
			if (index < 0)
				_AttributeTemplates.Add(value);
			else
				_AttributeTemplates[index] = value;
		}

		/// <summary>
		/// Gets an enumerable of all attributes set on this measurement value.
		/// </summary>
		public IEnumerable<KeyValuePair<ushort, GeneralToken<string>>> GetAttributes()
		{
			// Exposes the live list; changing attributes while enumerating throws.
			return _AttributeTemplates;
		}

		/// <summary>
		/// Returns the attribute with the specified key or null if it does not exist
		/// </summary>
		public GeneralToken<string> GetAttribute(ushort key)
		{
			// Keys are unique, so the first match is the only match; an absent key yields the
			// default, null.
			return _AttributeTemplates.Where(item => item.Key == key).Select(item => item.Value).FirstOrDefault();
		}

		/// <summary>
		/// Returns a human-ready string
		/// </summary>
		public override string ToString()
		{
			return string.Format("Value {0} attributes", _AttributeTemplates.Count);
		}
	}
}
