/*
 * Selects at most one FARO text export: the first source with an accepted extension that contains
 * a line starting with "+--". FilterSources checks the sources in order through
 * IsValidFaroTxtSource and stops at the first match, so later sources are never opened. A source
 * that cannot be read is logged and reported as unavailable (argument, unsupported, missing-file,
 * I/O and permission errors, via HandleFailedRead) or as defective (any other error). The search
 * then moves on to the next source.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using log4net;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;


namespace Zenlelio.WELVIREL.Qdb.Import.Common.InputFilters
{
	internal class FaroTxtInputFilter : IInputFilter
	{
		private static readonly ILog Log = LogManager.GetLogger(nameof(FaroTxtInputFilter));

		/// <summary>
		/// Accepted extensions with their leading dot, compared ignoring case.
		/// </summary>
		private readonly HashSet<string> _ValidExtensions;

		public FaroTxtInputFilter(IEnumerable<string> validExtensions)
		{
			if (validExtensions == null)
			{
				throw new System.ArgumentNullException(nameof(validExtensions));
			}
			_ValidExtensions = new HashSet<string>(validExtensions, System.StringComparer.OrdinalIgnoreCase);
		}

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

			// FirstOrDefault evaluates the predicate lazily, so reading and handler calls happen
			// only for sources up to and including the first match.
			var firstValidSource = sources.FirstOrDefault(inputSource => IsValidFaroTxtSource(inputSource, unavailableHandler, defectHandler));

			return firstValidSource != null ? new List<IInputSource> { firstValidSource } : new List<IInputSource>();
		}

		private bool IsValidFaroTxtSource(IInputSource inputSource, System.Action<IInputSource> unavailableHandler, System.Action<IInputSource, string, System.Exception> defectHandler)
		{
			// Sources with any other extension are rejected without being opened.
			if (InputFilterHelper.GetExtensionIfValid(inputSource.GetSourceName(), _ValidExtensions) == null)
			{
				return false;
			}

			try
			{
				using (var file = new StreamReader(inputSource.GetInputAsStream(), Encoding.Default))
				{
					var line = file.ReadLine();

					// Scans until a marker line is found, so a file without the marker is read to
					// its end; the marker must begin the line, so leading spaces prevent a match.
					while (line != null)
					{
						if (line.StartsWith("+--")) // this means we found a FARO .txt file
						{
							return true;
						}
						line = file.ReadLine();
					}

					return false;
				}
			}
			catch (System.ArgumentException ex)
			{

				HandleFailedRead(ex, unavailableHandler, inputSource);
			}
			catch (System.NotSupportedException ex)
			{
				HandleFailedRead(ex, unavailableHandler, inputSource);
			}
			catch (FileNotFoundException ex)
			{
				HandleFailedRead(ex, unavailableHandler, inputSource);
			}
			catch (IOException ex)
			{
				HandleFailedRead(ex, unavailableHandler, inputSource);
			}
			catch (SecurityException ex)
			{
				HandleFailedRead(ex, unavailableHandler, inputSource);
			}
			catch (System.UnauthorizedAccessException ex)
			{
				HandleFailedRead(ex, unavailableHandler, inputSource);
			}
			catch (System.Exception ex)
			{
				// Unexpected errors are reported as defects instead of unavailability, but the
				// source is still skipped.
				var errorMessage = "Could not read file \"" + inputSource.GetSourceFullName() + "\"";
				Log.Warn(errorMessage, ex);
				defectHandler.Invoke(inputSource, errorMessage, ex);
			}
			return false;
		}

		/// <summary>
		/// Shared handling for expected read failures: logs a warning with the full name, then
		/// reports the source as unavailable.
		/// </summary>
		private static void HandleFailedRead(System.Exception ex, System.Action<IInputSource> unavailableHandler, IInputSource inputSource)
		{
			var errorMessage = "Could not read file \"" + inputSource.GetSourceFullName() + "\"";
			Log.Warn(errorMessage, ex);
			unavailableHandler.Invoke(inputSource);
		}
	}
}
