using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DataService.Converters;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers
{
	/// <summary>
	/// Basic class for tree import parsers like the TxtTreeImportParser.
	/// All the conversion from TreeDataImage to DataImage is implemented here.
	/// </summary>
	public abstract class TreeImportParserBase : AbstractImportParser
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TreeImportParserBase"/> class for one input source.
		/// </summary>
		/// <param name="inputSource">The input source on which this import parser instance operates.</param>
		/// <param name="referenceConfiguration">The reference configuration to use to migrate the import options.</param>
		/// <param name="referenceCatalogs">The reference catalogs to use to migrate the import options.</param>
		/// <exception cref="ArgumentNullException">
		/// <i>referenceConfiguration</i> or <i>referenceCatalogs</i> is null.
		/// </exception>
		protected TreeImportParserBase(IInputSource inputSource, Configuration referenceConfiguration, CatalogCollection referenceCatalogs)
			: base(new ReadOnlyList<IInputSource>(inputSource))
		{
			if (referenceConfiguration == null)
			{
				throw new ArgumentNullException(nameof(referenceConfiguration));
			}

			if (referenceCatalogs == null)
			{
				throw new ArgumentNullException(nameof(referenceCatalogs));
			}

			// Both constructors validate their arguments first, then store private copies of the
			// reference data.
			Init(referenceConfiguration, referenceCatalogs);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TreeImportParserBase"/> class for multiple input sources.
		/// </summary>
		/// <param name="inputSources">The input sources on which this import parser instance operates.</param>
		/// <param name="referenceConfiguration">The reference configuration to use to migrate the import options.</param>
		/// <param name="referenceCatalogs">The reference catalogs to use to migrate the import options.</param>
		/// <exception cref="ArgumentNullException">
		/// <i>referenceConfiguration</i> or <i>referenceCatalogs</i> is null.
		/// </exception>
		protected TreeImportParserBase(IReadOnlyList<IInputSource> inputSources, Configuration referenceConfiguration, CatalogCollection referenceCatalogs)
			: base(inputSources)
		{
			if (referenceConfiguration == null)
			{
				throw new ArgumentNullException(nameof(referenceConfiguration));
			}

			if (referenceCatalogs == null)
			{
				throw new ArgumentNullException(nameof(referenceCatalogs));
			}

			Init(referenceConfiguration, referenceCatalogs);
		}

		/// <summary>
		/// The reference configuration to use to migrate the import options.
		/// </summary>
		protected Configuration ReferenceConfiguration { get; private set; }

		/// <summary>
		/// The reference catalogs to use to migrate the import options.
		/// </summary>
		protected CatalogCollection ReferenceCatalogs { get; private set; }


		/// <summary>
		/// Restarts this instance and resets all internal states.
		/// </summary>
		public override void Restart()
		{
			base.Restart();

			_ImportFinished = false;
		}

		/// <summary>
		/// Method which performs the import of the given input.
		/// </summary>
		/// <param name="context">The import context.</param>
		/// <param name="requestHints">The request hints which should be respected by the import.</param>
		/// <param name="importLog">The log in which to create log entries.</param>
		/// <param name="e">The Cancellation arguments used to cancel the import process. E.g. cancel: e.Cancel = true</param>
		/// <param name="notifier">The notifier for progress notifications.</param>
		/// <exception cref="ArgumentNullException">The parameter <i>importLog</i> is null</exception>
		protected override DataImage DoImport(IImportContext context, ImportRequestHints requestHints, ImportLog importLog, CancelEventArgs e = null, INotifier notifier = null)
		{
			if (importLog == null)
			{
				throw new ArgumentNullException(nameof(importLog));
			}

			var dataImage = DataImage.Empty;

			// A parser instance imports only once per Restart; later calls return an empty
			// DataImage without parsing again.
			if (_ImportFinished)
			{
				return dataImage;
			}

			try
			{
				// True only if the GenerateHighlightInformation bit is set in the flags.
				var generateHighlightInformation = (requestHints & ImportRequestHints.GenerateHighlightInformation)
				                                   == ImportRequestHints.GenerateHighlightInformation;

				var treeDataImage = DoParse(context, _InputSources, importLog, e, generateHighlightInformation, notifier);
				if (treeDataImage == null)
				{
					// The parser gave up (and logged why): the import stays empty.
					return dataImage;
				}

				var converter = new TreeDataImageConverter(ReferenceConfiguration, ReferenceCatalogs);
				dataImage = converter.Convert(treeDataImage, false);
				// Converter log entries are appended after conversion, so they follow any entries
				// DoParse wrote.
				importLog.AddAll(converter.GetLogEntries());
			}
			finally
			{
				// Set in finally so that a parse that throws also counts as finished; Restart is
				// needed before the input is parsed again.
				_ImportFinished = true;
			}

			return dataImage;
		}

		/// <summary>
		/// Method which performs the actual parsing of the given input.
		/// </summary>
		/// <param name="context">The import context.</param>
		/// <param name="sources">The input sources from which the data should be parsed.</param>
		/// <param name="importLog">The log in which to create log entries.</param>
		/// <param name="e">The arguments to react dynamically with cancel request</param>
		/// <param name="generateHighlightInformation">Request hint, if the highlight information should be generated or not.</param>
		/// <param name="notifier">The notifier for progress notifications.</param>
		/// <returns>A <see cref="TreeDataImage"/> object.</returns>
		protected abstract TreeDataImage DoParse(IImportContext context, IReadOnlyCollection<IInputSource> sources, ImportLog importLog, CancelEventArgs e = null, bool generateHighlightInformation = false, INotifier notifier = null);

		/// <summary>
		/// Creates the token provider.
		/// </summary>
		/// <param name="generatePositionInformations">if set to <c>true</c> position informations are kept.</param>
		/// <returns></returns>
		protected static GeneralTokenProvider CreateTokenProvider(bool generatePositionInformations)
		{
			// With position information, the complete provider is used; otherwise the value-only
			// provider is used, which keeps no file positions.
			return generatePositionInformations
				       ? (GeneralTokenProvider)CompleteGeneralTokenProvider.Instance
				       : ValueOnlyGeneralTokenProvider.Instance;
		}

		/// <summary>
		/// Initializes the reference configuration and reference catalog
		/// </summary>
		private void Init(Configuration referenceConfiguration, CatalogCollection referenceCatalogs)
		{
			// The configuration is round-tripped through its SOAP form and an XML clone, so the
			// parser works on its own copy, detached from the caller's instance.
			ReferenceConfiguration = referenceConfiguration.ToSoap().XmlClone().ToRest();

			// Catalogs are cloned the same way, as an array, and then rebuilt into a new
			// collection.
			var soapCatalogs = referenceCatalogs.ToSoap().ToArray().XmlClone();

			ReferenceCatalogs = new CatalogCollection(soapCatalogs.Select(p => p.ToRest()));
		}

		#region private fields

		private bool _ImportFinished;

		#endregion
	}
}
