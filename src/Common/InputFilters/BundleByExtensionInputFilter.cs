using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Security;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.InputFilters
{
	/// <summary>
	/// Picks either one file on its own or several files that share a base name and whose
	/// extensions make up a configured bundle.
	/// </summary>
	public class BundleByExtensionInputFilter : IInputFilter
	{
		private readonly HashSet<string> _ValidExtensions;
		private readonly List<HashSet<string>> _ExtensionBundles;

		/// <summary> Creates a new <see cref="BundleByExtensionInputFilter"/> </summary>
		/// <param name="validExtensions"> Only files with these extensions will be processed. </param>
		/// <param name="extensionBundles"> Only files with these extension for a given name. These combinations will be processed. All other files will be filtered. </param>
		public BundleByExtensionInputFilter(IEnumerable<string> validExtensions, IEnumerable<IEnumerable<string>> extensionBundles)
		{
			if (validExtensions == null)
			{
				throw new ArgumentNullException(nameof(validExtensions));
			}
			if (extensionBundles == null)
			{
				throw new ArgumentNullException(nameof(extensionBundles));
			}

			// Extensions are compared ignoring case, so ".CSV" and ".csv" count as the same
			// extension.
			_ValidExtensions = new HashSet<string>(validExtensions, StringComparer.OrdinalIgnoreCase);

			_ExtensionBundles = new List<HashSet<string>>();
			foreach (var extensionBundle in extensionBundles)
			{
				_ExtensionBundles.Add(new HashSet<string>(extensionBundle, StringComparer.OrdinalIgnoreCase));
			}
		}

		/// <summary>
		/// Returns the files of the first valid source's bundle that share its name, or only the first valid source if its extension belongs to no bundle.
		/// </summary>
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

			var result = new List<IInputSource>();
			// Keyed by extension, so only the first valid file with a given extension and the same
			// name is kept.
			var sourcesFiltered = new Dictionary<string, IInputSource>(StringComparer.OrdinalIgnoreCase);

			HashSet<string> validBundle = null;
			string validName = null;
			foreach (var inputSource in sources)
			{
				// The extension is null when the name has no extension or the extension is not in
				// the valid set; such sources are skipped.
				string extension = InputFilterHelper.GetExtensionIfValid(inputSource.GetSourceName(), _ValidExtensions);
				string name = InputFilterHelper.GetName(inputSource.GetSourceName());

				if (extension != null)
				{
					if (validName == null)
					{
						// Found first valid name and extension
						validName = name;
						sourcesFiltered.Add(extension, inputSource);

						// When an extension appears in several bundles, the last matching bundle
						// wins, because the loop does not stop at the first match.
						foreach (var bundle in _ExtensionBundles)
						{
							if (bundle.Contains(extension))
							{
								validBundle = bundle;
							}
						}

						// A first file whose extension belongs to no bundle is returned alone, and
						// later sources are never read.
						if (validBundle == null)
						{
							// No bundle allowed. 
							break;
						}
					}
					else
					{
						// Only files of the bundle with the same name are taken.
						if (validBundle.Contains(extension) && name == validName && !sourcesFiltered.ContainsKey(extension))
						{
							sourcesFiltered.Add(extension, inputSource);
						}
					}
				}
			}

			if (validBundle != null)
			{
				// We have a bundle so we take its files that were found.
				foreach (var extension in validBundle)
				{
					if (sourcesFiltered.TryGetValue(extension, out IInputSource foundSource))
					{
						result.Add(foundSource);
					}
				}
			}
			else
			{
				// We have only one name/extension, that is valid and we want it.
				foreach (var item in sourcesFiltered)
				{
					result.Add(item.Value);
				}
			}

			return result;

		}
	}

}
