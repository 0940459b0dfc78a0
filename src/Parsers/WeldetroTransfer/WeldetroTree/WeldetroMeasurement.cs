using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree.Fields;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer.WeldetroTree
{
	/// <summary>
	/// Service data object to provide all information that are necessary to insert a measurement in PiWeb.
	/// </summary>
	public class WeldetroMeasurement
	{
		/// <summary>
		/// Initializes a new instance of the WeldetroMeasurement class.
		/// </summary>
		/// <param name="index">Index of the measurement</param>
		/// <param name="lineOfOrigin">Line number in the MDB file where the measurement was defined</param>
		public WeldetroMeasurement(int index, int lineOfOrigin)
		{
			_Index = index;
			_LineOfOrigin = lineOfOrigin;
		}

		private readonly int _Index;
		private readonly int _LineOfOrigin;
		/// <summary>
		/// Keyed by node instance through WeldetroTreeNode's own equality, so each characteristic holds
		/// at most one value.
		/// </summary>
		private readonly Dictionary<WeldetroTreeNode, WeldetroMeasurementValue> _MeasurementValues = new Dictionary<WeldetroTreeNode, WeldetroMeasurementValue>();

		/// <summary>
		/// Sets an attribute of a measurement value.
		/// </summary>
		/// <param name="weldetroTreeNode">Characteristic to set attribute for</param>
		/// <param name="key">Pre-init-template-attribute id (key from initialization)</param>
		/// <param name="measurementValueAttribute">Measurement attribute value</param>
		public void SetValueAttribute(WeldetroTreeNode weldetroTreeNode, ushort key, GeneralToken<string> measurementValueAttribute)
		{
			// Only characteristic nodes carry values; the check runs before any entry is created,
			// so a rejected node leaves the dictionary unchanged.
			if (weldetroTreeNode.GetNodeType() != WeldetroElementType.Characteristic)
				throw new ArgumentException("weldetroTreeNode must be a characteristic");

			WeldetroMeasurementValue weldetroMeasurementValue;
			// The value for a characteristic is created on its first attribute and reused
			// afterwards, so attributes set for the same node accumulate in one value.
			if (!_MeasurementValues.TryGetValue(weldetroTreeNode, out weldetroMeasurementValue))
			{
				weldetroMeasurementValue = new WeldetroMeasurementValue();
				_MeasurementValues.Add(weldetroTreeNode, weldetroMeasurementValue);
			}

			weldetroMeasurementValue.SetAttribute(key, measurementValueAttribute);
		}

		/// <summary>
		/// Sets the WeldetroMeasurementValue for the specified node.
		/// </summary>
		public void SetValue(WeldetroTreeNode node, WeldetroMeasurementValue getValue)
		{
			// Replaces any value already stored for the node, including one built by
			// SetValueAttribute, and skips the characteristic check.
			_MeasurementValues[node] = getValue;
		}

		/// <summary>
		/// Get the measurement value for the node, null if there was no such value
		/// </summary>
		public WeldetroMeasurementValue GetValue(WeldetroTreeNode node)
		{
			WeldetroMeasurementValue weldetroMeasurementValue;
			// Missing nodes yield null instead of an exception, so callers must check the result.
			if(!_MeasurementValues.TryGetValue(node, out weldetroMeasurementValue))
			   return null;

			return weldetroMeasurementValue;
		}

		/// <summary>
		/// Gets an enumerator which provides all measurement values for this measurement.
		/// </summary>
		/// <returns>Enumerator</returns>
		public IEnumerable<KeyValuePair<WeldetroTreeNode, WeldetroMeasurementValue>> GetMeasurementValues()
		{
			// Returns the live dictionary: enumeration order is unspecified, and setting a value
			// while enumerating throws.
			return _MeasurementValues;
		}

		/// <summary>
		/// Gets the index of this measurement.
		/// </summary>
		/// <returns>Index</returns>
		public int GetIndex()
		{
			return _Index;
		}

		/// <summary>
		/// Gets the line number in the MDB file where the measurement was defined.
		/// </summary>
		/// <returns>Line number</returns>
		public int GetLineOfOrigin()
		{
			return _LineOfOrigin;
		}
	}
}
