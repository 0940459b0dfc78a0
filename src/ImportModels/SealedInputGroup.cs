using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels
{
	/// <summary>
	///     Represents one import input dataset consisting of one or more input files, an optional control file and an
	///     import format.
	/// </summary>
	public class SealedInputGroup
	{
		/// <summary>
		///     Sealed format
		/// </summary>
		public AbstractImportFormat ImportFormat { get; private set; }

		/// <summary>
		///     Sealed input collection
		/// </summary>
		public IReadOnlyList<IInputSource> InputSources { get; private set; }

		/// <summary>
		///     Sealed control file and additional data set.
		/// </summary>
		public IReadOnlyList<SealedControlFileDescriptor> ControlFileDescriptors { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="SealedInputGroup"/> class.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <param name="sources">The sources.</param>
		/// <param name="descriptors">The descriptors.</param>
		public SealedInputGroup( AbstractImportFormat format, IEnumerable<IInputSource> sources, IEnumerable<SealedControlFileDescriptor> descriptors )
		{
			ImportFormat = format;
			// The lists are copied, so later changes to the source group do not show in the sealed
			// group.
			InputSources = new List<IInputSource>( sources );
			ControlFileDescriptors = new List<SealedControlFileDescriptor>( descriptors );
		}

		/// <summary>
		/// Builds the sealed group out of an InputGroup.
		/// </summary>
		/// <param name="group">The group.</param>
		/// <returns></returns>
		public static SealedInputGroup BuildFrom( InputGroup group )
		{
			// Control file descriptors are sealed as well, so additional data lists are copied
			// too.
			return new SealedInputGroup( group.ImportFormat, group.InputSources, group.ControlFileDescriptors.Select( SealedControlFileDescriptor.BuildFrom ) );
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
			sb.Append( InputSources.ListInputFiles() );
			if( ControlFileDescriptors.Count > 0 )
			{
				sb.Append( ", " );
				sb.Append( string.Join( ", ", ControlFileDescriptors ) );
			}
			return sb.ToString();
		}
	}
}
