using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.ValviviaZwi;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Datamyte;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.EvlelixTxt;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.FaroTxt;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Inl;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Ins;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Ipn;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.LegacyHgvXmlParser;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Mdm;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Metrolog;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Prf;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Ptx;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.QdbImage;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.StatSvn;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.TestDummy;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers
{
	/// <summary>
	/// Creates an instance of an import parser by using the given settings
	/// </summary>
	public class ImportParserFactory : IParserOptionsDispatchTarget
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ImportParserFactory"/> class.
		/// </summary>
		/// <param name="databaseConfiguration">The database configuration which should be used.</param>
		/// <param name="databaseCatalogs">The database catalogs which should be used.</param>
		/// <param name="databaseConnection">The database connection which should be used.</param>
		/// <param name="csvSettings">The csv settings which should be used.</param>
		/// <param name="databaseFileHandling">The database file handling which should be used.</param>
		/// <param name="qualityDatabaseFactory">The quality database factory which should be used.</param>
		public ImportParserFactory(Configuration databaseConfiguration, CatalogCollection databaseCatalogs, DatabaseConnection databaseConnection, CsvSettings csvSettings, NGPS.IDatabaseFileHandling databaseFileHandling, IQualityDatabaseFactory qualityDatabaseFactory)
		{
			_DatabaseConfiguration = databaseConfiguration;
			_DatabaseCatalogs = databaseCatalogs;
			_DatabaseConnection = databaseConnection;
			_CsvSettings = csvSettings;

			// The report context is bound to the dispatcher of the thread that constructs this
			// factory, so the factory should be created on the thread whose dispatcher the report
			// services are expected to use.
			_ReportContext = NGPS.ReportContext.CreateForCurrentDispatcher()
			                     .With(databaseFileHandling)
			                     .With(qualityDatabaseFactory)
			                     .WithDefaultServices();
		}

		/// <summary>
		/// Creates the import parser.
		/// </summary>
		/// <exception cref="ArgumentNullException">description</exception>
		public IImportParser CreateImportParser(ImportDescription description)
		{
			// Reads the sources and parser options from the description; InputGroup and
			// ImportOptionsSource are dereferenced without further checks.
			if (description == null)
				throw new ArgumentNullException(nameof(description));

			var sources = description.InputGroup.InputSources;
			// The import options are copied before the parser options are taken from them.
			var parserOptions = description.ImportOptionsSource.CopyImportOptions().GetParserOptions();

			return CreateImportParser(sources, parserOptions);
		}

		/// <summary>
		/// Creates an import parser for one source using the given settings
		/// </summary>
		public IImportParser CreateImportParser(IInputSource source, ParserOptionsBase parserOptions)
		{
			// Wraps the single source in a one-element list so both overloads share the same
			// validation and dispatch path.
			return CreateImportParser(new ReadOnlyList<IInputSource>(source), parserOptions);
		}

		/// <summary>
		/// Creates an import parser using the given settings
		/// </summary>
		public IImportParser CreateImportParser(IReadOnlyList<IInputSource> sources, ParserOptionsBase parserOptions)
		{
			if (sources == null)
			{
				throw new ArgumentNullException(nameof(sources));
			}

			if (parserOptions == null)
			{
				throw new ArgumentNullException(nameof(parserOptions));
			}

			// An empty list is rejected here because most Call overloads read _Sources[0]
			// unconditionally and would otherwise throw an index error during dispatch.
			if (sources.Count == 0)
			{
				throw new ArgumentException("you must specify at least one input source");
			}

			// Sources and result are passed to the Call overloads through fields, because Dispatch
			// takes only the target. This makes the factory non-reentrant: two concurrent calls on
			// one instance would overwrite each other's state.
			_Sources = sources;
			_Result = null;

			// visitor pattern: parserOptions decides which Call() method gets called
			parserOptions.Dispatch(this);

			// The fields are cleared after dispatch so the factory keeps no reference to the
			// sources or the parser between calls. If no Call overload assigns a result, the
			// method returns null.
			var importParser = _Result;
			_Sources = null;
			_Result = null;
			return importParser;
		}

		#region Private fields

		/// <summary>
		/// The settings container for different csv settings
		/// </summary>
		private readonly CsvSettings _CsvSettings;

		/// <summary>
		/// The import sources for the import performed by the parser provides by this factory
		/// </summary>
		private IReadOnlyList<IInputSource> _Sources;

		/// <summary>
		/// The database catalogs referenced by this factory
		/// </summary>
		private readonly CatalogCollection _DatabaseCatalogs;

		/// <summary>
		/// The database configuration referenced by this factory
		/// </summary>
		private readonly Configuration _DatabaseConfiguration;

		/// <summary>
		/// The database connection referenced by this factory
		/// </summary>
		private readonly DatabaseConnection _DatabaseConnection;

		/// <summary>
		/// The import parser that was ultimately created by this factory
		/// </summary>
		private IImportParser _Result;

		/// <summary>
		/// The report context that is used to retrieve the services required by the ptx importer
		/// </summary>
		private readonly NGPS.ReportContext _ReportContext;

		#endregion

		#region IParserOptionsDispatchTarget Member

		public void Call(CsvParserOptions parserOptions)
		{
			// CSV takes the whole source list and is the only parser that receives the shared CSV
			// settings.
			_Result = new CsvImportParser(_Sources, _DatabaseConfiguration, _DatabaseCatalogs, _CsvSettings, parserOptions);
		}

		public void Call(TxtParserOptions parserOptions)
		{
			// Single-source parsers like this one receive only the first source; any further
			// sources in the list are ignored.
			_Result = new TxtTreeImportParser(_Sources[0], _DatabaseConfiguration, _DatabaseCatalogs, parserOptions);
		}

		public void Call(DmoParserOptions parserOptions)
		{
			// DMO receives all sources plus the connection and the quality database factory from
			// the report context, unlike the plain tree parsers.
			_Result = new DmoTreeImportParser(_Sources, _DatabaseConfiguration, _DatabaseCatalogs, _DatabaseConnection, _ReportContext.QualityDatabaseFactory, parserOptions);
		}

		public void Call(InlParserOptions parserOptions)
		{
			_Result = new InlTreeImportParser(_Sources[0], _DatabaseConfiguration, _DatabaseCatalogs, parserOptions);
		}

		public void Call(InsParserOptions parserOptions)
		{
			_Result = new InsTreeImportParser(_Sources[0], _DatabaseConfiguration, _DatabaseCatalogs, parserOptions);
		}

		public void Call(PtxParserOptions importOptions)
		{
			// PTX uses only the first source and the report context; the options argument is not
			// passed on.
			_Result = new PtxImportParser(_Sources[0], _ReportContext);
		}

		public void Call(WeldetroTransferParserOptions parserOptions)
		{
			// Like DMO, WELDETRO transfer receives all sources together with the connection and the
			// quality database factory.
			_Result = new WeldetroTransferTreeImportParser(_Sources, _DatabaseConfiguration, _DatabaseCatalogs, _DatabaseConnection, _ReportContext.QualityDatabaseFactory, parserOptions);
		}

		public void Call(QdbImageParserOptions parserOptions)
		{
			_Result = new QdbImageImportParser(_Sources[0], parserOptions);
		}

		public void Call(StatSvnParserOptions parserOptions)
		{
			_Result = new StatSvnTreeImportParser(_Sources[0], _DatabaseConfiguration, _DatabaseCatalogs, parserOptions);
		}

		public void Call(TestDummyParserOptions parserOptions)
		{
			_Result = new TestDummyTreeImportParser(_Sources[0], _DatabaseConfiguration, _DatabaseCatalogs, parserOptions);
		}

		public void Call(IpnParserOptions parserOptions)
		{
			_Result = new IpnTreeImportParser(_Sources[0], _DatabaseConfiguration, _DatabaseCatalogs, parserOptions);
		}

		public void Call(MdmParserOptions parserOptions)
		{
			_Result = new MdmImportParser(_Sources[0], _DatabaseConfiguration, _DatabaseCatalogs, parserOptions);
		}

		public void Call(HolosAsciiParserOptions parserOptions)
		{
			// Holos ASCII, PRF, FARO text and legacy HGV XML take the full source list; the
			// neighbouring Holos Evlelix parser takes only the first source.
			_Result = new HolosAsciiImportParser(_Sources, _DatabaseConfiguration, _DatabaseCatalogs, parserOptions);
		}

		public void Call(HolosEvlelixParserOptions parserOptions)
		{
			_Result = new HolosEvlelixParser(_Sources[0], _DatabaseConfiguration, _DatabaseCatalogs, parserOptions);
		}

		public void Call(DatamyteParserOptions parserOptions)
		{
			_Result = new DatamyteParser(_Sources[0], _DatabaseConfiguration, _DatabaseCatalogs, parserOptions);
		}

		public void Call(MetrologParserOptions parserOptions)
		{
			_Result = new MetrologParser(_Sources[0], _DatabaseConfiguration, _DatabaseCatalogs, parserOptions);
		}

		public void Call(ValviviaZwiParserOptions parserOptions)
		{
			_Result = new ValviviaZwiParser(_Sources[0], _DatabaseConfiguration, _DatabaseCatalogs, parserOptions);
		}

		public void Call(PrfParserOptions parserOptions)
		{
			_Result = new PrfParser(_Sources, _DatabaseConfiguration, _DatabaseCatalogs, parserOptions);
		}

		public void Call(FaroTxtParserOptions parserOptions)
		{
			_Result = new FaroTxtParser(_Sources, _DatabaseConfiguration, _DatabaseCatalogs, parserOptions);
		}

		public void Call(LegacyHgvXmlParserOptions parserOptions)
		{
			_Result = new LegacyHgvXmlParser.LegacyHgvXmlParser(_Sources, _DatabaseConfiguration, _DatabaseCatalogs, parserOptions);
		}

		#endregion
	}
}
