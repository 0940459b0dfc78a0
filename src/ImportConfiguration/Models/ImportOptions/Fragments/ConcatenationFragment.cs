namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

/// <summary>
///   Container definition for concatenation parser options.
/// </summary>
public class ConcatenationFragment
{
	#region Constructors

	/// <summary>
	///   Initializes a new instance of the <see cref="ConcatenationFragment" /> class.
	/// </summary>
	public ConcatenationFragment()
	{
		// The ID is prepended unless the setting is turned off explicitly.
		PrependID = true;
	}

	#endregion

	#region Properties

	/// <summary>
	///   Gets or sets a value indicating whether [prepend id].
	/// </summary>
	/// <value><c>true</c> if [prepend id]; otherwise, <c>false</c>.</value>
	public bool PrependID { get; set; }

	#endregion
}
