/*
 * Collects one measurement's header attributes, its top-level characteristics in document order,
 * and the date and time formats taken from lextype attributes; the reader returns it even when
 * parsing stops partway.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.LegacyHgvXmlParser.Reader
{
	public class LegacyHgvXmlMeasurement
	{
		#region constructors

		public LegacyHgvXmlMeasurement()
		{
			this.Attributes = new Dictionary<string, GeneralToken<string>>();
			this.Characteristics = new List<LegacyHgvXmlCharacteristic>();
		}

		#endregion

		#region properties

		public Dictionary<string, GeneralToken<string>> Attributes { get; private set; }

		public List<LegacyHgvXmlCharacteristic> Characteristics { get; }

		public GeneralToken<string> MeasurementDateFormat { get; set; }

		public GeneralToken<string> MeasurementTimeFormat { get; set; }

		#endregion

		#region methods

		public void AddAttribute(string name, string value)
		{
			// Null or empty values are dropped, so a missing key means no usable value was read
			// for that name.
			if (value.IsNullOrEmpty())
			{
				return;
			}

			this.Attributes.Remove(name);
			this.Attributes.Add(name, new ValueOnlyGeneralToken<string>(value));
		}

		public void AddCharacteristic(LegacyHgvXmlCharacteristic characteristic)
		{
			this.Characteristics.Add(characteristic);
		}

		#endregion
	}
}
