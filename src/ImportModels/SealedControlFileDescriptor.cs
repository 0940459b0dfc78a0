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
	public class SealedControlFileDescriptor
	{
		/// <summary>
		///     Sealed control file.
		/// </summary>
		public IInputSource ControlFile { get; private set; }

		/// <summary>
		///     Sealed control file and additional data set.
		/// </summary>
		public IReadOnlyList<AdditionalDataSourceDescriptor> AdditionalData { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="SealedControlFileDescriptor"/> class.
		/// </summary>
		/// <param name="controlFile">The control file.</param>
		/// <param name="additionalData">The additional data.</param>
		public SealedControlFileDescriptor( IInputSource controlFile, IEnumerable<AdditionalDataSourceDescriptor> additionalData )
		{
			ControlFile = controlFile;
			// Additional data is copied, so entries added later to the mutable descriptor do not
			// appear here.
			AdditionalData = new List<AdditionalDataSourceDescriptor>( additionalData );
		}

		/// <summary>
		/// Builds the sealed control file descriptor out of a common control file descriptor object.
		/// </summary>
		/// <param name="descr">The descr.</param>
		/// <returns></returns>
		public static SealedControlFileDescriptor BuildFrom( ControlFileDescriptor descr )
		{
			return new SealedControlFileDescriptor( descr.ControlFile, descr.AdditionalData );
		}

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
			// ControlFile must not be null here, because its full name is read directly.
			sb.Append( ControlFile.GetSourceFullName() );
			if( AdditionalData.Count > 0 )
			{
				sb.Append( " -> " );
			}
			sb.Append( AdditionalData.Select( additionalDescr => additionalDescr.AdditionalDataSource ).ListInputFiles() );
			sb.Append( "}" );
			return sb.ToString();
		}
	}
}
