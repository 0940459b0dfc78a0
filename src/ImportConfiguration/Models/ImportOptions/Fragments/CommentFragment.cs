namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

/// <summary>
///   Container definition for parser options regarding file comment.
/// </summary>
public class CommentFragment
{
	#region Constructors

	/// <summary>
	///   Initializes a new instance of the <see cref="CommentFragment" /> class.
	/// </summary>
	public CommentFragment()
	{
		// Defaults to empty rather than null, so an unconfigured comment can be used as a string
		// directly.
		Comment = string.Empty;
	}

	#endregion

	#region Properties

	/// <summary>
	///   Gets or sets the comment.
	/// </summary>
	/// <value>The comment.</value>
	public string Comment { get; set; }

	#endregion

}
