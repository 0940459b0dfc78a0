/*
 * Holds one imported measurement: its attributes, raw data, roles and a value per inspection plan
 * characteristic. It also holds a link to the part it belongs to. AttachToPart and DetachFromPart
 * keep that link in step with the part's own list of measurements. Identity rests only on a UUID
 * made when the item is created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportData
{
	[DebuggerDisplay("Measurement {MeasurementValues.Count} values")]
	public class MeasurementTreeItem : ITreeItem
	{
		public MeasurementTreeItem()
		{
			// Each instance gets a fresh UUID, so two separately built measurements never compare
			// equal, even with identical contents.
			Uuid = Guid.NewGuid();
			MeasurementValues = new Dictionary<InspectionPlanTreeItem, MeasurementValueTreeItem>();
			Attributes = new Dictionary<ushort, object>();
			AttributeTemplates = new AttributeTemplates();
			RawData = new List<RawDataTreeItem>();
			// Every measurement starts with the Measurement role; further roles are added through
			// AddEntityRole.
			EntityRoles = new HashSet<string> {StandardEntityRoles.Measurement};
			FilePositionInfos = new List<FilePositionInfo>();
		}

		public Guid Uuid { get; private set; }
		public Entity Entity => Entity.Measurement;
		public HashSet<string> EntityRoles { get; private set; }
		public Dictionary<ushort, object> Attributes { get; private set; }
		public AttributeTemplates AttributeTemplates { get; private set; }
		public Dictionary<InspectionPlanTreeItem, MeasurementValueTreeItem> MeasurementValues { get; private set; }
		public ICollection<RawDataTreeItem> RawData { get; private set; }
		public InspectionPlanTreeItem MeasuredPart { get; private set; }
		public List<FilePositionInfo> FilePositionInfos { get; private set; }

		public void AddEntityRole(string role)
		{
			EntityRoles.Add(role);
		}

		public bool HasEntityRole(string role)
		{
			return EntityRoles.Contains(role);
		}

		public IEnumerable<string> GetEntityRoles()
		{
			return EntityRoles;
		}

		/// <summary>
		/// Only part-type items are accepted. Attaching to the current part does nothing. Attaching
		/// to a new part first detaches from the old one, so the measurement is registered with at
		/// most one part.
		/// </summary>
		public void AttachToPart(InspectionPlanTreeItem part)
		{
			if (part == null)
			{
				throw new ArgumentNullException(nameof(part));
			}
			if (part.Type != InspectionPlanItemType.Part)
			{
				throw new ArgumentException("measurements cannot be attached to characteristics");
			}
			if (part == MeasuredPart)
			{
				return;
			}
			if (MeasuredPart != null)
			{
				DetachFromPart(MeasuredPart);
			}
			MeasuredPart = part;
			part.AddMeasurement(this);
		}

		/// <summary>
		/// With no argument it detaches from whatever part is set. With a part argument it detaches
		/// only if that is the current part, and otherwise does nothing. MeasuredPart is cleared
		/// before RemoveMeasurement is called.
		/// </summary>
		public void DetachFromPart(InspectionPlanTreeItem part = null)
		{
			if (MeasuredPart == null)
			{
				return;
			}
			var oldRef = MeasuredPart;
			if (part != null && part != oldRef)
			{
				return;
			}
			MeasuredPart = null;
			oldRef.RemoveMeasurement(this);
		}

		/// <summary>
		/// Hashing and equality use only the UUID, so the item stays stable as a dictionary key
		/// while its attributes change.
		/// </summary>
		public override int GetHashCode()
		{
			return Uuid.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			var o = obj as MeasurementTreeItem;
			return o != null && Uuid == o.Uuid;
		}

		public bool Equals(MeasurementTreeItem m)
		{
			return m != null && Uuid == m.Uuid;
		}
	}
}
