/*
 * Finds the import options for a format by walking from the target path up through its parents. At
 * each path, the cached options are keyed by format identifier, so an entry on the nearest path
 * wins over ones further up.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories
{
	using System;
	using System.Collections.Generic;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
	using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;

	public class PathNameCacheImportOptionsSourceFactory : IImportOptionsSourceFactory
	{
		private readonly PathInformation _TargetPath;
		private readonly IDictionary<PathInformation, Dictionary<string, ImportOptionsSource>> _ImportOptionsCache;

		public PathNameCacheImportOptionsSourceFactory(PathInformation targetPath, IDictionary<PathInformation, Dictionary<string, ImportOptionsSource>> importOptionsCache)
		{
			if (targetPath == null)
				throw new ArgumentNullException(nameof(targetPath));
			if (importOptionsCache == null)
				throw new ArgumentNullException(nameof(importOptionsCache));
			_TargetPath = targetPath;
			_ImportOptionsCache = importOptionsCache;
		}

		public ImportOptionsSource CreateImportOptionsSource(AbstractImportFormat importFormat)
		{
			ImportOptionsSource result = null;
			var path = _TargetPath;
			// An empty cache skips the walk and returns null.
			if (_ImportOptionsCache.Count > 0)
			{
				while (true)
				{
					// For target /a/b this checks /a/b, then /a, then the root. A path that has
					// entries but none for this format does not stop the walk.
					if (_ImportOptionsCache.TryGetValue(path, out var optionsOfPath))
					{
						var formatIdentifier = importFormat.FormatIdentifier;
						if (optionsOfPath.TryGetValue(formatIdentifier, out result))
							break;
					}

					// Reaching the root without a match ends the loop with result still null.
					if (path.IsRoot)
						break;

					path = path.ParentPath;
				}
			}

			return result;
		}


		/// <inheritdoc />
		public override string ToString()
		{
			return $"PathNameCacheImportOptionsSourceFactory[{_TargetPath}]";
		}
	}
}
