namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories.Exceptions
{
	using System;
	using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation;

	/// <summary>
	/// Exception that indicates an generic <see cref="ImportOptions"/> load exception
	/// </summary>
	public class ImportOptionsReadException : ImportOptionsException
	{
		#region Properties

		/// <summary>
		/// Gets the location of the <see cref="ImportOptionsException"/>
		/// </summary>
		public IImportSettingsLocation Location { get; private set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes an instance of <see cref="ImportOptionsReadException"/> with a message,
		/// an inner exception, and the <see cref="IImportSettingsLocation"/> that was used.
		/// </summary>
		/// <param name="message">Message</param>
		/// <param name="location">Location of import settings that is associated with this exception</param>
		/// <param name="innerException">Inner exception</param>
		public ImportOptionsReadException(string message, IImportSettingsLocation location, Exception innerException) : base(message, innerException)
		{
			// Location is kept only to report where loading failed. The constructor does not check
			// it, so it may be null.
			Location = location;
		}

		#endregion
	}
}
