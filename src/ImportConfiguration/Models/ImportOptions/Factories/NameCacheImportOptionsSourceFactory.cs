namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories
{
	using System;
	using System.Collections.Generic;
	using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;

	/// <summary>
	/// Defines an implementation of <see cref="IImportOptionsSourceFactory"/> that
	/// returns <see cref="ImportOptionsSource"/> that were stored at the current configuration.
	/// </summary>
	public class NameCacheImportOptionsSourceFactory : IImportOptionsSourceFactory
	{
		private readonly Dictionary<string, ImportOptionsSource> _ImportOptionsCache;

		/// <summary>
		/// The dictionary is kept by reference, not copied, so later changes by the owner are seen
		/// by lookups.
		/// </summary>
		public NameCacheImportOptionsSourceFactory(Dictionary<string, ImportOptionsSource> importOptionsCache)
		{
			if (importOptionsCache == null)
				throw new ArgumentNullException(nameof(importOptionsCache));
			_ImportOptionsCache = importOptionsCache;
		}

		/// <summary>
		/// Creates an import options source based on an import format by searching for the identifier of the
		/// provided import format.
		/// </summary>
		/// <param name="importFormat">Import format that supplies the identifier</param>
		public ImportOptionsSource CreateImportOptionsSource(AbstractImportFormat importFormat)
		{
			if (importFormat == null)
				throw new ArgumentNullException(nameof(importFormat));

			// Returns null when no options are stored for the format identifier, so callers must
			// handle a missing entry. A null FormatIdentifier makes the dictionary lookup throw
			// ArgumentNullException.
			return _ImportOptionsCache.TryGetValue(importFormat.FormatIdentifier, out var importOption)
					   ? importOption
					   : null;
		}


		/// <inheritdoc />
		public override string ToString()
		{
			return "NameCacheImportOptionsSourceFactory";
		}
	}
}
