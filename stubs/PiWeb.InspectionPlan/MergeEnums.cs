// Stand-in for the maker's inspection-plan library (Zenlelio.WELVIREL.PiWeb.InspectionPlan): the merge settings' enums.
namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan {
	/// <summary>What is done, and reported, for an item of a kind (new parts, new catalog entries, …).</summary>
	public enum ItemsAction {
		None,
		Add,
		Ignore,
		Reject,
		DoNotImport,
		NotYetDetermined,
		NewAndExistingItems,
		ExistingItems,
		MergeNew,
		MergeNewFiltered
	}

	/// <summary>Which attributes of existing entities a merge updates.</summary>
	public enum AttributeMergeBehavior {
		/// <summary>No attribute of an existing entity is changed.</summary>
		Minimal,
		/// <summary>Every imported attribute is written.</summary>
		Update,
		/// <summary>Every imported attribute except the custom non-merge attributes is written.</summary>
		FilterCustomOrPaired
	}

	/// <summary>How values of an existing measurement are treated when an imported measurement extends it.</summary>
	public enum OverwriteExistingValues {
		/// <summary>Imported values always replace existing ones.</summary>
		Never,
		/// <summary>Existing values are kept.</summary>
		NoUpdate,
		/// <summary>Existing values are replaced when the imported measurement is newer.</summary>
		UpdateIfNewer,
		/// <summary>Only values that don't exist yet are written.</summary>
		UpdateIfEmpty
	}

	public enum EnumerationMode {
		/// <summary>Depth first, without the start entity.</summary>
		Recursive,
		/// <summary>Depth first, with the start entity.</summary>
		RecursiveIncludingRoot,
		/// <summary>Level by level, with the start entity.</summary>
		Breadth,
		/// <summary>Depth first with the start entity, characteristics before sub-parts.</summary>
		DetailOrder,
		/// <summary>The start entity and all below it.</summary>
		SelfAndDescendants,
		/// <summary>Depth first with the start entity; characteristics' children are not entered.</summary>
		StartAndStopAtResultCharacteristic
	}
}
