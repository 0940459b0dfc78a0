namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories.Exceptions
{
	/// <summary>
	/// Exception that indicates that the import options used for the current operation are no longer supported.
	/// </summary>
	public class ImportOptionsNoLongerSupported : ImportOptionsException
	{
		#region Constructors

		/// <summary>
		/// Initializes an instance of <see cref="ImportOptionsNoLongerSupported"/> with a message.
		/// </summary>
		/// <param name="message">Message to show additional information of the exception</param>
		public ImportOptionsNoLongerSupported(string message) : base(message)
		{
		}

		#endregion
	}
}
