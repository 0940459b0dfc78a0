namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules {

	/// <summary>Defines when a part has to be created or updated</summary>
	public enum CreateParentPartPolicy {
		/// <summary>Build the complete part hierarchy for the full qualified path that is currently imported, even if it wouldn't fit together with the root path (when importing multiple files/parts)</summary>
		BuildHierarchyOnImportRoot,

		/// <summary>Build the part hierarchy for the root path of the whole import (when importing multiple files/parts) but only from the last Path element on for each import</summary>
		BuildHierarchyOnRoot,

		/// <summary>Always try to find the immediate parent/path and if not found, create it.</summary>
		AlwaysCreateParentPart,

		/// <summary>If there is only one import root, create part hierarchy. Behaves like <see cref="AlwaysCreateParentPart"/>, if there is more then one import root.</summary>
		CreateParentPartForRootImportOnly
	}
}
