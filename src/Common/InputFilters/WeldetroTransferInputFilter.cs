/*
 * Chooses transfer files: either a .dfq file alone, or a .dfd and .dfx pair that share a base
 * name. The first .dfd or .dfx fixes that name, compared case-sensitively, and later files with
 * the same name replace the stored one. A .dfq counts only if it appears before any .dfd or .dfx,
 * and it ends the scan at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.InputFilters
{
	public class WeldetroTransferInputFilter : IInputFilter
	{
		public List<IInputSource> FilterSources(IEnumerable<IInputSource> sources, System.Func<IInputSource, bool> isIncompleteDecision, System.Action<IInputSource> incompleteHandler, System.Action<IInputSource> unavailableHandler, System.Action<IInputSource, string, System.Exception> defectHandler)
		{
			if (sources == null)
			{
				throw new System.ArgumentNullException(nameof(sources));
			}
			if (isIncompleteDecision == null)
			{
				throw new System.ArgumentNullException(nameof(isIncompleteDecision));
			}
			if (incompleteHandler == null)
			{
				throw new System.ArgumentNullException(nameof(incompleteHandler));
			}
			if (unavailableHandler == null)
			{
				throw new System.ArgumentNullException(nameof(unavailableHandler));
			}
			if (defectHandler == null)
			{
				throw new System.ArgumentNullException(nameof(defectHandler));
			}

			string validName = null;
			IInputSource dfd = null;
			IInputSource dfx = null;
			IInputSource dfq = null;

			foreach (var input in sources)
			{
				var extension = Path.GetExtension(input.GetSourceName());
				var name = Path.GetFileNameWithoutExtension(input.GetSourceName());

				if (validName == null || name == validName)
				{
					if (extension != null && extension.Equals(".dfd", System.StringComparison.OrdinalIgnoreCase))
					{
						dfd = input;
						validName = name;
						continue;
					}
					if (extension != null && extension.Equals(".dfx", System.StringComparison.OrdinalIgnoreCase))
					{
						dfx = input;
						validName = name;
						continue;
					}
					// Example: "x.dfq", "a.dfd" returns [x.dfq]; "a.dfd", "x.dfq" ignores the .dfq
					// because the name is already fixed.
					if (validName == null && extension != null && extension.Equals(".dfq", System.StringComparison.OrdinalIgnoreCase))
					{
						dfq = input;
						break;
					}
				}
			}

			var result = new List<IInputSource>();

			if (dfq != null)
			{
				result.Add(dfq);
			}
			else if (dfd != null && dfx == null)
			{
				// A lone .dfd may still be accepted, depending on isIncompleteDecision; a lone
				// .dfx below is always reported as incomplete.
				if (!isIncompleteDecision.Invoke(dfd))
				{
					result.Add(dfd);
				}
				else
				{
					incompleteHandler.Invoke(dfd);
				}
			}
			else if (dfd == null && dfx != null)
			{
				incompleteHandler.Invoke(dfx);
			}
			else if (dfx != null)
			{
				// Both sources are set here, because the single-file cases were handled above; if
				// neither was found, the result stays empty.
				result.Add(dfd);
				result.Add(dfx);
			}

			return result;
		}
	}
}
