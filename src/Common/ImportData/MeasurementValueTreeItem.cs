/*
 * Holds one measured value as attribute data. Collections are created lazily, so an empty instance
 * holds no lists or dictionaries until one is read. Its role is always MeasurementValue and cannot
 * be changed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportData
{
	[DebuggerDisplay("{Value}")]
	public class MeasurementValueTreeItem : ITreeItem
	{
		private const ushort ValueAttributeKey = 1;

		List<FilePositionInfo> _FilePositionInfos;
		ICollection<RawDataTreeItem> _RawData;
		Dictionary<ushort, object> _Attributes;
		AttributeTemplates _AttributeTemplates;

		public MeasurementValueTreeItem()
		{
		}

		public MeasurementValueTreeItem(double value)
		{
			// Reading Attributes here creates the dictionary before the value is stored under the
			// value key.
			Attributes.Add(ValueAttributeKey, value);
		}

		/// <summary>
		/// Yields NaN when the value attribute is missing or holds anything other than a double.
		/// </summary>
		private double Value => Attributes.TryGetValue(ValueAttributeKey, out var v) ? v as double? ?? Double.NaN : Double.NaN;
		public List<FilePositionInfo> FilePositionInfos => _FilePositionInfos ?? (_FilePositionInfos = new List<FilePositionInfo>());
		public Entity Entity => Entity.MeasurementValue;
		public Dictionary<ushort, object> Attributes => _Attributes ?? (_Attributes = new Dictionary<ushort, object>());
		public AttributeTemplates AttributeTemplates => _AttributeTemplates ?? (_AttributeTemplates = new AttributeTemplates());
		public ICollection<RawDataTreeItem> RawData => _RawData ?? (_RawData = new List<RawDataTreeItem>());

		public void AddEntityRole(string role)
		{
			// Roles are fixed for this type, so callers must not try to add one.
			throw new NotSupportedException("Adding entity roles to a measurement value is not supported!");
		}

		public bool HasEntityRole(string role)
		{
			// Matched case-insensitively, so "measurementvalue" also counts.
			return string.Equals(StandardEntityRoles.MeasurementValue, role, StringComparison.OrdinalIgnoreCase);
		}

		public IEnumerable<string> GetEntityRoles()
		{
			return new[] {StandardEntityRoles.MeasurementValue};
		}
	}
}
