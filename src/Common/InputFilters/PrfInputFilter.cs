/*
 * Selects a .prf file together with the .png or .jpg images that share its base name. The first
 * .prf becomes the main source. Images are grouped by base name: all of them while no main is
 * known, afterwards only those matching its name, ignoring case. If the main name has images, the
 * result is the main followed by them. A main without images goes to incompleteHandler and yields
 * an empty list, and input without any .prf also gives an empty list.
 */
using System;
using System.Collections.Generic;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.InputFilters
{
	public class PrfInputFilter : IInputFilter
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

			var imageSources = new MultiDictionary<string, IInputSource>(StringComparer.InvariantCultureIgnoreCase);
			IInputSource mainSource = null;
			string mainFileName = null;
			foreach (var input in sources)
			{
				// Later .prf files fall through to the image check, fail it, and are ignored.
				if (mainSource == null && InputFilterHelper.GetExtensionIfValid(input.GetSourceName(), MainExtensions) != null)
				{
					mainFileName = InputFilterHelper.GetName(input.GetSourceName());
					mainSource = input;
				}
				else if (InputFilterHelper.GetExtensionIfValid(input.GetSourceName(), ImageExtensions) != null)
				{
					var imageFileName = InputFilterHelper.GetName(input.GetSourceName());

					// Example: "x.png", "p.prf", "p.jpg", "q.png" stores x.png and p.jpg, skips
					// q.png, and returns [p.prf, p.jpg].
					if (mainFileName == null || mainFileName.Equals(imageFileName, System.StringComparison.InvariantCultureIgnoreCase))
					{
						imageSources.Add(imageFileName, input);
					}
				}
			}

			var result = new List<IInputSource>();
			if (mainSource != null)
			{
				var prfImages = imageSources[mainFileName];
				// Both null and empty are checked, so either kind of indexer result for a missing
				// name counts as no images.
				if (prfImages == null || prfImages.Count == 0)
				{
					incompleteHandler.Invoke(mainSource);
				}
				else
				{
					result.Add(mainSource);
					result.AddRange(prfImages);
				}
			}

			return result;
		}

		/// <summary>
		/// The extension sets include the leading dot to match the output of Path.GetExtension, and
		/// they ignore case.
		/// </summary>
		public static HashSet<string> MainExtensions = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase)
		{
			".prf"
		};

		public static HashSet<string> ImageExtensions = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase)
		{
			".png",
			".jpg"
		};
	}
}
