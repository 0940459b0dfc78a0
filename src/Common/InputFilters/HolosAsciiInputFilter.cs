/*
 * Pairs a .nom file and an .act file that share one base name. The first source with either
 * extension fixes the name. Later files with exactly that name, compared case-sensitively, replace
 * the stored source of their kind; extensions themselves match ignoring case. Finding both gives
 * [act, nom]; finding one sends it to isIncompleteDecision, which either keeps it alone or hands
 * it to incompleteHandler; finding neither gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.InputFilters
{
	public class HolosAsciiInputFilter : IInputFilter
	{
		public List<IInputSource> FilterSources(IEnumerable<IInputSource> sources, Func<IInputSource, bool> isIncompleteDecision, Action<IInputSource> incompleteHandler, Action<IInputSource> unavailableHandler, Action<IInputSource, string, Exception> defectHandler)
		{
			if (sources == null)
			{
				throw new ArgumentNullException(nameof(sources));
			}
			if (isIncompleteDecision == null)
			{
				throw new ArgumentNullException(nameof(isIncompleteDecision));
			}
			if (incompleteHandler == null)
			{
				throw new ArgumentNullException(nameof(incompleteHandler));
			}
			if (unavailableHandler == null)
			{
				throw new ArgumentNullException(nameof(unavailableHandler));
			}
			if (defectHandler == null)
			{
				throw new ArgumentNullException(nameof(defectHandler));
			}

			string validName = null;
			IInputSource actSource = null;
			IInputSource nomSource = null;

			foreach (var input in sources)
			{
				var extension = Path.GetExtension(input.GetSourceName());
				var name = Path.GetFileNameWithoutExtension(input.GetSourceName());

				// Example: "a.nom", "b.act", "a.act" fixes the name "a", skips b.act and returns
				// [a.act, a.nom].
				if (validName == null || name == validName)
				{
					if (extension != null && extension.Equals(".nom", System.StringComparison.OrdinalIgnoreCase))
					{
						nomSource = input;
						validName = name;
						continue;
					}
					if (extension != null && extension.Equals(".act", System.StringComparison.OrdinalIgnoreCase))
					{
						actSource = input;
						validName = name;
					}
				}
			}

			var result = new List<IInputSource>();
			// && binds tighter than ||, so this holds when exactly one of the two sources was
			// found.
			if (actSource != null && nomSource == null || nomSource != null && actSource == null)
			{
				var incompleteSource = actSource ?? nomSource;
				if (!isIncompleteDecision.Invoke(incompleteSource))
				{
					result.Add(incompleteSource);
				}
				else
				{
					incompleteHandler.Invoke(incompleteSource);
				}
			}
			else if (nomSource != null)
			{
				// Reached only when both sources are set, because the single-source case was
				// handled above.
				result.Add(actSource);
				result.Add(nomSource);
			}

			return result;
		}
	}
}
