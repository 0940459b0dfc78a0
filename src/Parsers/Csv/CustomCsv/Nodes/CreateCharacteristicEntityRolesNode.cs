/*
 * Tags every item of the inspection plan tree with role names, walking depth-first from the root
 * and handling each item before its children. The roles depend only on the item's type, its
 * parent's type and its child count.
 */
using System;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Exceptions;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Nodes
{
	public class CreateCharacteristicEntityRolesNode : IFlowExecutable
	{
		public void Run(Context context)
		{
			SetCharacteristicEntityRoles(context.Tree);
		}
		private void SetCharacteristicEntityRoles(InspectionPlanTreeItem item)
		{
			// Stops the recursion on a null item, including a missing tree at the root.
			if (item == null)
			{
				return;
			}
			// A characteristic always gets Characteristic and exactly one of ParentCharacteristic
			// or CharacteristicLeaf. For Part > A > A1, A gets Characteristic, Feature and
			// ParentCharacteristic, while A1 gets Characteristic, FeatureCharacteristic and
			// CharacteristicLeaf.
			SetEntityRoleCharacteristic(item);
			SetEntityRoleFeature(item);
			SetEntityRoleParentCharacteristic(item);
			SetEntityRoleFeatureCharacteristic(item);
			SetEntityRoleCharacteristicLeaf(item);
			foreach(var i in item.GetChildren())
			{
				SetCharacteristicEntityRoles(i);
			}
		}

		private void SetEntityRoleCharacteristic(InspectionPlanTreeItem item)
		{
			if (item.Type == InspectionPlanItemType.Characteristic)
			{
				item.AddEntityRole("Characteristic");
			}
		}
		private void SetEntityRoleFeature(InspectionPlanTreeItem item)
		{
			if (item.Parent != null && item.Parent.Type == InspectionPlanItemType.Part && item.Type == InspectionPlanItemType.Characteristic)
			{
				item.AddEntityRole("Feature");
			}
		}
		private void SetEntityRoleParentCharacteristic(InspectionPlanTreeItem item)
		{
			if (item.Type == InspectionPlanItemType.Characteristic && item.ChildCount > 0)
			{
				item.AddEntityRole("ParentCharacteristic");
			}
			
		}
		private void SetEntityRoleFeatureCharacteristic(InspectionPlanTreeItem item)
		{
			if (item.Parent != null &&
				item.Parent.Type == InspectionPlanItemType.Characteristic &&
				item.Type == InspectionPlanItemType.Characteristic
				)
			{
				item.AddEntityRole("FeatureCharacteristic");
			}
		}

		private void SetEntityRoleCharacteristicLeaf(InspectionPlanTreeItem item)
		{
			if (item.Type == InspectionPlanItemType.Characteristic && item.ChildCount == 0)
			{
				item.AddEntityRole("CharacteristicLeaf");
			}

		}
	}
}
