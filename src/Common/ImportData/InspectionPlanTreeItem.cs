using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportData
{
	/// <inheritdoc />
	[DebuggerDisplay("{Name}")]
	public sealed class InspectionPlanTreeItem : ITreeItem, IComparable<InspectionPlanTreeItem>, IEquatable<InspectionPlanTreeItem>
	{
		#region Fields

		private readonly Dictionary<string, InspectionPlanTreeItem> _Children = new Dictionary<string, InspectionPlanTreeItem>();

		private readonly HashSet<MeasurementTreeItem> _Measurements = new HashSet<MeasurementTreeItem>();

		private HashSet<string> _EntityRoles;
		private AttributeTemplates _AttributeTemplates;

		#endregion

		#region Constructors

		/// <summary>
		///     Constructor which takes a single <see cref="FilePositionInfo" />
		/// </summary>
		/// <param name="type">Type of the item in the inspection plan (e.g. Part or Characteristic)</param>
		/// <param name="name">The name of the inspection plan item</param>
		/// <param name="filePositionInfo">The position in a source file.</param>
		public InspectionPlanTreeItem(InspectionPlanItemType type, string name,
			FilePositionInfo filePositionInfo)
			: this(type, name, new[] { filePositionInfo })
		{
		}

		/// <summary>
		///     Constructor which takes a <see cref="IPositionalString" />
		/// </summary>
		/// <param name="type">Type of the item in the inspection plan (e.g. Part or Characteristic)</param>
		/// <param name="positionalName">An string object with an position information for the name</param>
		public InspectionPlanTreeItem(InspectionPlanItemType type, IPositionalString positionalName)
			: this(type, positionalName.GetValue(), positionalName.GetAbsoluteFilePositions())
		{
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="InspectionPlanTreeItem" /> class.
		/// </summary>
		/// <param name="type">Type of the item in the inspection plan (e.g. Part or Characteristic)</param>
		/// <param name="name">The name of the inspection plan item</param>
		/// <param name="filePositionInfo">
		///     The position in a source file which has been parsed. Can be a collection if theres PCI data.
		/// </param>
		public InspectionPlanTreeItem(InspectionPlanItemType type, string name = "", IEnumerable<FilePositionInfo> filePositionInfo = null)
		{
			Type = type;
			Name = name;

			// Store the position(s) information
			FilePositionInfos = new List<FilePositionInfo>();
			if (filePositionInfo != null)
			{
				// The positions are copied into a new list, so the caller's sequence is enumerated
				// once and not kept.
				FilePositionInfos.AddRange(filePositionInfo);
			}

			DataType = ItemDataType.Variable;
			Uuid = Guid.NewGuid();

			Attributes = new Dictionary<ushort, object>();

			_EntityRoles = new HashSet<string>();
			// Only Part and Characteristic get a default role. Any other type starts with no
			// roles, and Entity throws for it.
			switch (type)
			{
				case InspectionPlanItemType.Part:
					_EntityRoles.Add("Part");
					break;
				case InspectionPlanItemType.Characteristic:
					_EntityRoles.Add("Characteristic");
					break;
			}

			RawData = new List<RawDataTreeItem>();
		}

		#endregion

		#region Properties

		/// <summary>
		///     Gets the number of children this <see cref="InspectionPlanTreeItem" /> has
		/// </summary>
		/// <value>The child count</value>
		public int ChildCount
		{
			get { return _Children.Count; }
		}

		/// <summary>
		///     Gets the _uuid of the inspection plan item
		/// </summary>
		/// <value>The _uuid of the inspection plan item</value>
		public Guid Uuid { get; set; }

		/// <summary>
		///     Gets the name of the tree item
		/// </summary>
		/// <value>The name of the tree item</value>
		public string Name { get; set; }

		/// <summary>
		///     Gets the type of the inspection plan item (e.g. Part or Characteristc) as <see cref="InspectionPlanItemType" />
		/// </summary>
		/// <value>The type of the inspection plan item (e.g. Part or Characteristc)</value>
		public InspectionPlanItemType Type { get; private set; }

		/// <summary>
		///     Gets the data type of the characteristics variable
		/// </summary>
		/// <value>The data type of the characteristics variable</value>
		public ItemDataType DataType { get; private set; }

		/// <summary>
		///     Gets the raw data item as <see cref="RawDataTreeItem" />
		///     Should only be accessed if the type is <see cref="InspectionPlanItemType.Characteristic" />
		/// </summary>
		/// <value>The raw data item</value>
		public ICollection<RawDataTreeItem> RawData { get; private set; }

		/// <summary>
		///     Gets the parent item of this tree item
		/// </summary>
		/// <value>The parent item</value>
		public InspectionPlanTreeItem Parent { get; private set; }

		/// <summary>
		///     Gets the entity corresponding to the tree item.
		///     Return value <see cref="Entity.Part" /> is returned for a part item type and
		///     <see cref="Entity.Characteristic" /> is returned for a characteristic item type
		/// </summary>
		/// <value>The corresponding QDB entity</value>
		public Entity Entity
		{
			get
			{
				if (Type == InspectionPlanItemType.Characteristic)
				{
					return Entity.Characteristic;
				}
				if (Type == InspectionPlanItemType.Part)
				{
					return Entity.Part;
				}
				// Only item types other than Part and Characteristic reach this.
				throw new InvalidOperationException("No entity type is corresponding to '" + Type + "'. This branch should never be reachable.");
			}
		}

		public AttributeTemplates AttributeTemplates
		{
			// The templates are created on first access and the same instance is returned
			// afterwards.
			get { return _AttributeTemplates = _AttributeTemplates ?? new AttributeTemplates(); }
		}

		public Dictionary<ushort, object> Attributes { get; private set; }

		/// <summary>
		///     Stores the source position(s) for the item.
		///     This can be more than one if there is pci information available.
		/// </summary>
		public List<FilePositionInfo> FilePositionInfos { get; private set; }

		#endregion

		#region Methods

		/// <summary>
		///     Adds a entity role to the item
		/// </summary>
		/// <param name="role">The name of the role</param>
		public void AddEntityRole(string role)
		{
			_EntityRoles.Add(role);
		}

		/// <summary>
		///     Determines whether the tree item has a certain role
		/// </summary>
		/// <param name="role">The role</param>
		/// <returns>true if the role is present</returns>
		public bool HasEntityRole(string role)
		{
			return _EntityRoles.Contains(role);
		}

		/// <summary>
		///     Gets the entity roles which are attached to the tree item
		/// </summary>
		/// <returns>A collection of entity roles</returns>
		public IEnumerable<string> GetEntityRoles()
		{
			return _EntityRoles;
		}

		/// <summary>
		///     Gets the child with the given name if available
		/// </summary>
		/// <param name="name">The name of the child</param>
		/// <param name="child">The corresponding child if found otherwise NULL</param>
		/// <returns>true if the item is found otherwise false</returns>
		public bool TryGetChild(string name, out InspectionPlanTreeItem child)
		{
			return _Children.TryGetValue(name, out child);
		}

		/// <summary>
		///     Gets the children of the tree item
		/// </summary>
		/// <returns>A collection of <see cref="InspectionPlanTreeItem" /></returns>
		public IEnumerable<InspectionPlanTreeItem> GetChildren()
		{
			return _Children.Values;
		}

		/// <summary>
		///     Add a child to the <see cref="InspectionPlanTreeItem" />
		/// </summary>
		/// <param name="child">The child <see cref="InspectionPlanTreeItem" />, must not be null</param>
		/// <exception cref="ArgumentNullException">
		///     Will be thrown if the parameter {<paramref name="child" />} is null
		/// </exception>
		public void AddChild(InspectionPlanTreeItem child)
		{
			if (child == null)
			{
				throw new ArgumentNullException(nameof(child));
			}

			// it makes no sense to add parts to characteristics
			if (Type == InspectionPlanItemType.Characteristic && child.Type == InspectionPlanItemType.Part)
			{
				throw new InvalidOperationException("parts cannot be added to characteristics");
			}

			// check for existing child
			if (_Children.TryGetValue(child.Name, out InspectionPlanTreeItem currentChild))
			{
				// do nothing if it's exact the same child
				if (ReferenceEquals(currentChild, child))
				{
					// A different item with the same name is removed first and left with no
					// parent, so the newer child replaces it.
					return;
				}

				// otherwise detach existing child from tree
				RemoveChild(currentChild.Name);
			}

			// The child goes into the dictionary before SetParent runs. SetParent calls AddChild
			// on this item again, which then finds the same reference under the name and returns
			// at once instead of looping. Children are keyed by their Name at the time they are
			// added, compared ordinally and case-sensitively, and a null Name makes the lookup
			// throw ArgumentNullException.
			_Children.Add(child.Name, child);
			child.SetParent(this);
		}

		/// <summary>
		///     Sets the parent of the item
		/// </summary>
		/// <param name="parent">The parent item</param>
		public void SetParent(InspectionPlanTreeItem parent)
		{
			// check if we already have the exact same parent
			if (ReferenceEquals(parent, Parent))
			{
				// Returning here also ends the round trip AddChild → SetParent → AddChild when the
				// link already exists.
				return;
			}

			// it makes no sense to add parts to characteristics
			if (parent != null && parent.Type == InspectionPlanItemType.Characteristic && Type == InspectionPlanItemType.Part)
			{
				// This is thrown before the old parent is touched, so a rejected call leaves the
				// tree unchanged.
				throw new InvalidOperationException("parts cannot be added to characteristics");
			}

			// remove old parent
			Parent?.RemoveChild(Name);

			// set new parent
			Parent = parent;

			// add child to new parent
			Parent?.AddChild(this);
		}

		/// <summary>
		///     Removes a child from its parent item if its available
		/// </summary>
		/// <param name="name">The name of the item which should be removed</param>
		public void RemoveChild(string name)
		{
			if (_Children.TryGetValue(name, out InspectionPlanTreeItem child))
			{
				// Removing the entry before clearing the parent matters. SetParent(null) calls
				// RemoveChild on this item again, finds nothing and stops there.
				_Children.Remove(name);

				// detach child from inspection plan
				// setter will implicitly call RemoveChild
				child.SetParent(null);
			}
		}

		/// <summary>
		///     Add a collection of children to the parent
		/// </summary>
		/// <param name="children">A colletion of children</param>
		public void AddChildren(IEnumerable<InspectionPlanTreeItem> children)
		{
			foreach (InspectionPlanTreeItem child in children)
			{
				AddChild(child);
			}
		}

		public void ClearChildren()
		{
			// The keys are copied first because RemoveChild changes the dictionary while it is
			// being walked.
			foreach (string childName in new List<string>(_Children.Keys))
			{
				RemoveChild(childName);
			}
		}

		/// <summary>
		///     Returns a <see cref="String" /> that represents the current <see cref="InspectionPlanTreeItem" />.
		/// </summary>
		/// <returns>A <see cref="String" /> that represents the current <see cref="InspectionPlanTreeItem" />.</returns>
		public override string ToString()
		{
			// A null Name is shown as an empty string.
			return Name ?? "";
		}

		public IEnumerable<MeasurementTreeItem> GetMeasurements()
		{
			return _Measurements;
		}

		public void RemoveMeasurement(MeasurementTreeItem measurement)
		{
			if (!_Measurements.Contains(measurement))
			{
				return;
			}

			// The measurement leaves the set before DetachFromPart is called.
			_Measurements.Remove(measurement);
			measurement.DetachFromPart(this);
		}


		public void AddMeasurement(MeasurementTreeItem measurement)
		{
			// Only parts hold measurements. Every other type is rejected, not only
			// characteristics.
			if (Type != InspectionPlanItemType.Part)
			{
				throw new ArgumentException("measurements cannot be added to characteristics");
			}

			// An item already held returns early, so AttachToPart runs only once per measurement.
			if (_Measurements.Contains(measurement))
			{
				return;
			}

			_Measurements.Add(measurement);
			measurement.AttachToPart(this);

			// Spare capacity is released each time the count reaches a multiple of 100, e.g. at
			// 100 and 200 items, rather than after every add.
			if (_Measurements.Count % 100 == 0)
			{
				_Measurements.TrimExcess();
			}
		}


		public void ClearMeasurements()
		{
			MeasurementTreeItem mt;
			// Items are taken one at a time instead of with foreach because RemoveMeasurement
			// changes the set, and changing a HashSet while enumerating it throws. The loop ends
			// when the set is empty.
			while ((mt = _Measurements.FirstOrDefault()) != null)
			{
				RemoveMeasurement(mt);
			}
		}

		#endregion

		#region IComparable Member

		/// <inheritdoc />
		public int CompareTo(InspectionPlanTreeItem other)
		{
			// Ordering ignores case. other must not be null.
			return string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
		}

		#endregion

		#region IEquatable<InspectionPlanTreeItem> Members

		/// <inheritdoc />
		public override int GetHashCode()
		{
			// The hash uses the name, ignoring case, while Equals uses reference identity. Equal
			// items always hash alike, but changing Name on an item stored in a hash set makes it
			// unfindable there.
			return StringComparer.OrdinalIgnoreCase.GetHashCode(Name ?? "");
		}

		/// <inheritdoc />
		public bool Equals(InspectionPlanTreeItem other)
		{
			return ReferenceEquals(this, other);
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			return Equals(obj as InspectionPlanTreeItem);
		}

		#endregion
	}
}
