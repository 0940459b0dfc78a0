/*
 * Declares a filter that turns a sequence of input sources into a list. It takes a predicate that
 * decides incompleteness and callbacks for incomplete, unavailable and defective sources.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.InputFilters {
	public interface IInputFilter {
		List<IInputSource> FilterSources(
			IEnumerable<IInputSource> sources,
			Func<IInputSource, bool> isIncompleteDecision,
			Action<IInputSource> incompleteHandler,
			Action<IInputSource> unavailableHandler,
			Action<IInputSource, string /* message */, Exception> defectHandler
		);
	}
}
