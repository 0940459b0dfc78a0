/*
 * Holds one named characteristic as text attributes keyed by element name, plus child
 * characteristics; the reader creates each child once per name and finds it again through
 * GetChildcharacteristic, so values from several groups merge into one child.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.LegacyHgvXmlParser.Reader
{
	public class LegacyHgvXmlCharacteristic
	{
		#region constructors

		public LegacyHgvXmlCharacteristic(string name)
		{
			this.Attributes = new Dictionary<string, GeneralToken<string>>();
			this.ChildCharacteristics = new List<LegacyHgvXmlCharacteristic>();
			this.Name = name;
		}

		#endregion

		#region properties

		public Dictionary<string, GeneralToken<string>> Attributes { get; }

		public string Name { get; }

		public List<LegacyHgvXmlCharacteristic> ChildCharacteristics { get; }

		#endregion

		#region methods

		public void AddAttribute(string name, string value)
		{
			if (value.IsNullOrEmpty())
			{
				return;
			}

			// Removing first lets a repeated name replace the earlier value, where Add alone would
			// throw for an existing key.
			this.Attributes.Remove(name);
			this.Attributes.Add(name, new ValueOnlyGeneralToken<string>(value));
		}

		public void AddChildcharacteristic(LegacyHgvXmlCharacteristic characteristic)
		{
			this.ChildCharacteristics.Add(characteristic);
		}

		public LegacyHgvXmlCharacteristic GetChildcharacteristic(string name)
		{
			// Case-sensitive exact match on Name; returns the first such child, or null if none
			// matches.
			return this.ChildCharacteristics.FirstOrDefault(characteristic => characteristic.Name.Equals(name));
		}

		#endregion
	}
}
