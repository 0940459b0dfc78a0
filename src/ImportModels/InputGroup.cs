using System.Collections.Generic;
using System.Text;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels
{
	/// <summary>
	///     Represents one import input dataset consisting of one or more input files, an optional control file and an
	///     import format.
	/// </summary>
	public class InputGroup
	{
		/// <summary>
		///     Mutable input collection.
		/// </summary>
		public List<IInputSource> InputSources = new List<IInputSource>();

		/// <summary>
		///     Mutable control file and additional data set.
		/// </summary>
		public List<ControlFileDescriptor> ControlFileDescriptors = new List<ControlFileDescriptor>();

		/// <summary>
		///     Mutable format
		/// </summary>
		public AbstractImportFormat ImportFormat;

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>
		/// A string that represents the current object.
		/// </returns>
		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append( InputSources.ListInputFiles() );
			// The separator is added only when there are control files, so a group with none
			// prints only its inputs.
			if( ControlFileDescriptors.Count > 0 )
			{
				sb.Append( ", " );
				sb.Append( string.Join( ", ", ControlFileDescriptors ) );
			}
			return sb.ToString();
		}
	}
}
