// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.Logging.Import): the kind (stage or source) of an import log.
namespace Zenlelio.WELVIREL.PiWeb.Common.Logging.Import {
	public enum ImportLogType {
		Unspecific,
		Import,
		DataStreaming,
		Configuration,
		LogAll,
		Error,
		Database,
		Info,
		Merge,
		ImportOnly,
		File,
		Parse,
		Parsing,
		Preprocessing,
		InspectionPlan,
		Source,
		MehiAndLog,
		JobLoaded,
		StandardFormattedLog,
		NonPostprocessed,
		Legacy,
		Data,
		Qdb,
		Weldetro,
		InMemory,
		CSV
	}
}
