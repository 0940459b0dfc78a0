using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels.Strategies;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels
{
	/// <summary>
	///     Builds input groups from a set of input sources.
	/// </summary>
	public class InputGroupBuilder
	{
		private static readonly ILog _Log = LogManager.GetLogger("InputGroupBuilder");

		private readonly IFormatDetectionErrorHandler _ErrorHandler;

		/// <summary>
		///     Initialize a new instance of type <see cref="InputGroupBuilder" />.
		/// </summary>
		/// <param name="errorHandler">
		///     Handler for input source format recognition errors. Defaults to
		///     <see cref="FormatDetectionErrorHandlerBase" />.
		/// </param>
		public InputGroupBuilder( IFormatDetectionErrorHandler errorHandler = null )
		{
			_ErrorHandler = errorHandler ?? new FormatDetectionErrorHandlerBase();

			// explicitly setting this to null, to emphasize that no default format is set
			DefaultFormat = null;
		}

		/// <summary>
		///     Gets or sets the default format that is used for input sources without any known binding.
		/// </summary>
		public AbstractImportFormat DefaultFormat { get; set; }

		/// <summary>
		///     Enables filtering of input groups in the building step to a subset of all formats known to the
		///     <see cref="ImportFormatCollection" />.
		/// </summary>
		/// <remarks>
		///     If this property is <c>null</c>, all known formats are used. Any format listed here must also be known to the
		///     <see cref="ImportFormatCollection" />.
		/// </remarks>
		public List<AbstractImportFormat> AllowedFormats { get; set; }

		/// <summary>
		///     Builds the input groups from <paramref name="sources" />.
		/// </summary>
		/// <param name="sources">One or more input source to group.</param>
		/// <exception cref="ArgumentNullException">The parameter may not be <c>null</c>.</exception>
		/// <returns>An enumerator providing the built <see cref="InputGroup" /> instances.</returns>
		public IEnumerable<SealedInputGroup> Build( IEnumerable<IInputSource> sources )
		{
			if( sources == null )
			{
				throw new ArgumentNullException( nameof( sources ) );
			}

			// The set drops duplicate sources, and every later step removes from this one set, so
			// a source ends up in at most one group or error report.
			var currentInputSet = new HashSet<IInputSource>( sources );
			// Control files go first so that format filters never see them and their base names
			// are free for matching groups later.
			var controlFilesDescriptors = ExtractControlFiles( currentInputSet );
			// Data files named by a control file are taken out of the set here, before grouping,
			// so no format claims them as ordinary inputs.
			ExtractAdditionalDataFiles( currentInputSet, controlFilesDescriptors );

			var inputGroups = GroupInputs( currentInputSet );

			// all input sources that did remain unchanged after all formats were tried must belong to the default
			// format, if there is one, otherwise excplicitly handle them as error case.
			foreach( var input in currentInputSet )
			{
				if( DefaultFormat == null )
				{
					_ErrorHandler.HandleUnknownFormatSource( input );
				}
				else
				{
					inputGroups.Add( new InputGroup { InputSources = { input }, ImportFormat = DefaultFormat } );
				}
			}

			// Only groups built above can take control files; a descriptor that matches none stays
			// in the dictionary and is reported just below.
			var mappedGroups = MapControlFilesToGroups( inputGroups, controlFilesDescriptors );

			//All remaining controlFiles that haven't been bound to any existing group indicate dead paths to input files!
			//Althou their parsing process has and might have brought input files to consideration.
			foreach( var controlFileDescriptor in controlFilesDescriptors.Values )
			{
				_ErrorHandler.HandleUnboundControlFile( controlFileDescriptor );
			}

			//Issue all errors that did occur.
			_ErrorHandler.FlushErrors();

			// The sequence is lazy, so each enumeration builds new sealed copies of the groups.
			return mappedGroups.Select( SealedInputGroup.BuildFrom );
		}

		private IEnumerable<InputGroup> MapControlFilesToGroups( ICollection<InputGroup> groups, IDictionary<string, ControlFileDescriptorState> controlFilesDescriptors )
		{
			var mappedInputGroups = new HashSet<InputGroup>( groups );
			// With no control files every group is returned unchanged.
			if( controlFilesDescriptors.Count <= 0 )
			{
				return mappedInputGroups;
			}

			foreach( var inputGroup in groups )
			{
				var unreadableDescriptors = new List<ControlFileDescriptorState>();

				//Matching controlfiles against inputs and removal of already processed inidcators
				foreach( var inputSource in inputGroup.InputSources )
				{
					ControlFileDescriptorState controlFileDescriptor;
					// Matching is by base name, without case, so a control file binds to any group
					// input that shares its name without extension.
					if( !controlFilesDescriptors.TryGetValue( inputSource.GetSourceBaseName(), out controlFileDescriptor ) )
					{
						continue;
					}

					// Removing the entry marks it as bound; whatever is left after all groups is
					// reported as unbound.
					controlFilesDescriptors.Remove( inputSource.GetSourceBaseName() );
					inputGroup.ControlFileDescriptors.Add( controlFileDescriptor.Descriptor );
					/* Controlfiles are only bound if all neccessary information have been parsed. 
					 * Hence even unreadable controlfiles cannot have a meaning. 
					 * A suitable inspection can be issued, which treats this following condition as an error.
					 */
					if( controlFileDescriptor.HasError || !controlFileDescriptor.IsReadable )
					{
						unreadableDescriptors.Add( controlFileDescriptor );
					}
				}
				if( unreadableDescriptors.Count != 0 )
				{
					_ErrorHandler.HandleInvalidControlFiles( SealedInputGroup.BuildFrom( inputGroup ), unreadableDescriptors );
					// A group that holds one bad control file is dropped as a whole, and all its
					// bad descriptors are reported together.
					mappedInputGroups.Remove( inputGroup );
				}
			}
			return mappedInputGroups;
		}

		private static void ExtractAdditionalDataFiles( HashSet<IInputSource> currentInputSet, Dictionary<string, ControlFileDescriptorState> controlFilesDescriptors )
		{

			foreach( var controlFilePair in controlFilesDescriptors )
			{
				var desktopDescriptor = controlFilePair.Value.Descriptor;
				var controlFileSource = desktopDescriptor.ControlFile;
				//Missing control files remain unprocessed and become singular movable inputs.
				if( controlFileSource == null )
				{
					continue;
				}

				if( !controlFileSource.Exists() )
				{
					_Log.DebugFormat( "Control file does not exist anymore: {0} ", controlFileSource.GetSourceFullName() );
					continue;
				}

				_Log.DebugFormat( "Parsing control file {0}.", controlFileSource.GetSourceFullName() );
				try
				{
					var results = desktopDescriptor.AdditionalData;

					var parser = new ControlFileParser();
					#region Control file stream
					using( var ctlStream = controlFileSource.GetInputAsStream() )
					{
						foreach( var additionalDataEntry in parser.ParseControlFile( ctlStream ) )
						{
							var volume = controlFileSource.GetVolume();

							var sourceDirectory = controlFileSource.GetSourceDirectory();
							var additionalDataPath = System.IO.Path.Combine( sourceDirectory,
								additionalDataEntry.AdditionalDataPath );

							// An entry whose resolved path leaves the control file's directory, as
							// with "..\x.dat", is skipped and marks the file as erroneous without
							// stopping the other entries.
							if( !IsInsideDirectory( additionalDataPath, sourceDirectory ) )
							{
								_Log.WarnFormat( "Additional data path {0} in control file {1} is outside of {2}.", additionalDataEntry.AdditionalDataPath, controlFileSource.GetSourceFullName(), sourceDirectory );
								controlFilePair.Value.HasError = true;
								continue;
							}

							var relatedAdditionalDataSource = volume.GetSourceFor( additionalDataPath );
							results.Add( new AdditionalDataSourceDescriptor( additionalDataEntry.TargetCharacteristic, relatedAdditionalDataSource ) );
						}
					}
					#endregion

					if( parser.HasErrors )
					{
						controlFilePair.Value.HasError = true;
					}

					//After a control file has been parsed it is removed from the input list.
					foreach( var dataSourceDescriptor in desktopDescriptor.AdditionalData )
					{
						// Paths are compared without case, matching the usual Windows file system
						// behaviour.
						currentInputSet.RemoveWhere( inputSource => inputSource.GetSourceFullName().Equals( dataSourceDescriptor.AdditionalDataSource.GetSourceFullName(), StringComparison.OrdinalIgnoreCase ) );
					}
				}
				catch( Exception ex )
				{
					_Log.Error( $"Reading of control file {controlFileSource.GetSourceFullName()} failed.", ex );
					// Entries added before the failure stay in the descriptor; the unreadable flag
					// later causes the group to be rejected.
					controlFilePair.Value.ReadabilityError = ex;
					controlFilePair.Value.IsReadable = false;
				}
			}
		}

		private static bool IsInsideDirectory( string path, string directory )
		{
			// An empty directory resolves against the current working directory.
			var basePath = System.IO.Path.GetFullPath( string.IsNullOrEmpty( directory ) ? "." : directory );
			// A trailing separator keeps a sibling such as "C:\data2" from passing as inside
			// "C:\data".
			if( !basePath.EndsWith( System.IO.Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal ) )
			{
				basePath += System.IO.Path.DirectorySeparatorChar;
			}

			return System.IO.Path.GetFullPath( path ).StartsWith( basePath, StringComparison.OrdinalIgnoreCase );
		}

		private List<InputGroup> GroupInputs( ICollection<IInputSource> currentInputSet )
		{
			var groups = new List<InputGroup>();

			// Formats are tried in list order, so an earlier format takes first claim on the
			// shared inputs.
			var allowedFormats = AllowedFormats ?? ImportFormatCollection.KnownFormats;

			foreach( var format in allowedFormats )
			{
				bool filterCompleted;
				do
				{
					/* The ignoredInput list ist introduced to prevent unending filter iterations (endless loops).
					 * Elements added to this list indicate, that the the corresponding source failed to filter
					 * without deleting it from the source list. An infinite loop would occur, simply because
					 * filtering is restarted if the previous did modify the list. Even if the modification is a removal of
					 * an element from the list without the ability to create a group with all the elements from
					 * the previous filter.*/
					var ignoredInput = new List<IInputSource>();
					filterCompleted = true;
					// The filter runs again after each found group or reported input until one
					// pass neither finds a group nor reports a source.
					var foundInputs = format.FormatInformation.InputFilter.FilterSources( currentInputSet, _ErrorHandler.IsImportIncomplete, source =>
					{
						_ErrorHandler.HandleIncompleteImport( source );
						ignoredInput.Add( source );
						filterCompleted = false;
					}, source =>
					{
						_ErrorHandler.HandleUnavailableImport( source );
						ignoredInput.Add( source );
						filterCompleted = false;
					}, ( source, message, exception ) =>
					{
						_ErrorHandler.HandleFormatDetectionError( source, message, exception );
						ignoredInput.Add( source );
						filterCompleted = false;
					} );

					if( foundInputs != null && foundInputs.Count != 0 )
					{
						var group = new InputGroup { InputSources = foundInputs, ImportFormat = format };

						foreach( var input in foundInputs )
						{
							currentInputSet.Remove( input );
						}

						groups.Add( group );

						/* This often caused issues with mapping controlfiles to groups, as regular affected. To avoid minor
						 * issues which also wont be recognized as the the control files might be trivial (identity mappings) or
						 * completely irrelevant.
						 * This issues have been avoided by exchanging the position of the control file loading and input gouping.*/
						filterCompleted = false;
					}


					// Reported sources leave the set, so the next pass cannot report them again
					// and the loop ends.
					foreach( var input in ignoredInput )
					{
						currentInputSet.Remove( input );
					}
				} while( !filterCompleted );
			}

			return groups;
		}

		private static Dictionary<string, ControlFileDescriptorState> ExtractControlFiles( ICollection<IInputSource> inputSet )
		{
			var controlFilesDescriptors = new Dictionary<string, ControlFileDescriptorState>( StringComparer.OrdinalIgnoreCase );
			#region Remove all control files
			foreach( var inputSource in inputSet )
			{
				var extension = inputSource.GetSourceExtension();

				// Only the ".ctl" extension, in any case, marks a control file.
				if( !string.Equals( extension, ".ctl", StringComparison.OrdinalIgnoreCase ) )
				{
					continue;
				}

				_Log.DebugFormat( "Discovered control file {0}", inputSource.GetSourceFullName() );
				// A further control file with the same base name, from another folder or differing
				// only in case, is not taken as a control file, since keys ignore case and directory.
				if( controlFilesDescriptors.ContainsKey( inputSource.GetSourceBaseName() ) )
				{
					_Log.WarnFormat( "Control file {0} shares its base name with another control file.", inputSource.GetSourceFullName() );
					continue;
				}
				controlFilesDescriptors.Add( inputSource.GetSourceBaseName(), new ControlFileDescriptorState { Descriptor = new ControlFileDescriptor { ControlFile = inputSource } } );
			}

			foreach( var controlFile in controlFilesDescriptors )
			{
				inputSet.Remove( controlFile.Value.Descriptor.ControlFile );
			}
			#endregion
			return controlFilesDescriptors;
		}
	}
}
