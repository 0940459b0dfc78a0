using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels
{
	/// <summary>
	///     Represents a control file with its target characteristic, the related physical data source and
	///     the actual run attribute
	/// </summary>
	public class ControlFileDescriptor
	{
		/// <summary>
		///     Mutable control file.
		/// </summary>
		public IInputSource ControlFile;

		/// <summary>
		///     Mutable control file and additional data set.
		/// </summary>
		public readonly List<AdditionalDataSourceDescriptor> AdditionalData = new List<AdditionalDataSourceDescriptor>();

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>
		/// A string that represents the current object.
		/// </returns>
		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append( "{" );
			sb.Append( ControlFile.GetSourceFullName() );
			if( AdditionalData.Count > 0 )
			{
				sb.Append( " -> " );
			}
			// With no additional data only the control file name is printed, without the arrow.
			sb.Append( AdditionalData.Select( additionalDescr => additionalDescr.AdditionalDataSource ).ListInputFiles() );
			sb.Append( "}" );
			return sb.ToString();
		}
	}
}
