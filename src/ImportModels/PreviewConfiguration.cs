namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels
{
	/// <summary>
	/// Options for a setting preview.
	/// </summary>
	public class PreviewConfiguration
	{
		/// <summary>
		/// Entities not below the target path will be included in the preview changeset.
		/// </summary>
		public bool IncludeEntitesNotBelowTargetPath;

		/// <summary>
		/// The preview changeset contains a list of unmeasured paths.
		/// </summary>
		public bool IncludeListOfUnmeasuredPaths;

		/// <summary>
		/// Unmeasured entities are marked.
		/// </summary>
		public bool MarkUnmeasuredEntites;
	}
}
