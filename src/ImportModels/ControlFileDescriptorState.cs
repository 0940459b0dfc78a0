using System;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels
{
	/// <summary>
	/// Parse state of one control file while inputs are grouped; HasError and IsReadable decide
	/// whether its group is rejected.
	/// </summary>
	public class ControlFileDescriptorState
	{
		/// <summary>
		/// Descriptor which represents a control file with its additional data sources. 
		/// </summary>
		public ControlFileDescriptor Descriptor;

		/// <summary>
		///	Indicates if the parsing of the control file has encountered errors. 
		/// </summary>
		public bool HasError;

		/// <summary>
		///	The exception which caused the HasError flag to be set. 
		/// </summary>
		public Exception Error;

		/// <summary>
		/// The exception which occurred while reading the control file.
		/// </summary>
		public Exception ReadabilityError;

		/// <summary>
		/// Indicates if the control file could be read.
		/// </summary>
		public bool IsReadable = true;
	}
}
