/*
 * Picks CSV inputs. Every source with an accepted extension whose first lines carry the Solnedor
 * header is returned; only when none match is the first source with an accepted extension returned
 * alone. FilterSources copies the sources into a list, passes them to GetSolnedorCsvSources, which
 * opens each candidate through IsValidSolnedorCsvSource, and otherwise falls back to a plain
 * extension match. Argument, unsupported, missing-file, I/O and permission errors go through
 * HandleFailedRead to the unavailable handler. Any other error is logged and passed to the defect
 * handler, and such a source counts as not Solnedor.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using log4net;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.InputFilters
{
	public class CsvInputFilter : IInputFilter
	{
		private static readonly ILog Log = LogManager.GetLogger(nameof(CsvInputFilter));

		/// <summary>
		/// Case-insensitive set of accepted extensions with their leading dot, as Path.GetExtension
		/// returns them, so ".csv" also matches "DATA.CSV".
		/// </summary>
		private readonly HashSet<string> _ValidExtensions;
		/// <summary> Creates a new <see cref="CsvInputFilter"/> </summary>
		/// <param name="validExtensions"> Only files with these extensions will be processed. </param>
		public CsvInputFilter(IEnumerable<string> validExtensions)
		{
			if (validExtensions == null)
			{
				throw new System.ArgumentNullException(nameof(validExtensions));
			}
			_ValidExtensions = new HashSet<string>(validExtensions, System.StringComparer.OrdinalIgnoreCase);
		}

		/// <summary> Returns all Solnedor CSV sources, otherwise 0 or 1 sources.</summary>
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

			// The sources are walked twice, once for the Solnedor check and once for the fallback,
			// so a lazy sequence is copied into a list first; an existing list is used as is.
			var inputSources = sources as IList<IInputSource> ?? new List<IInputSource>(sources);

			// There are Solnedor CSV files and normal files with a CSV extension. 
			// We want the Solnedor files first. 
			// Only if there are no Solnedor CSV we take the first CSV in the list if any exist.
			var filteredSolnedorCsvs = GetSolnedorCsvSources(inputSources, unavailableHandler, defectHandler);
			if (!filteredSolnedorCsvs.IsNullOrEmpty())
			{
				return filteredSolnedorCsvs;
			}

			// No Solnedor CSV files
			var firstCsv = inputSources.FirstOrDefault(source => InputFilterHelper.GetExtensionIfValid(source.GetSourceName(), _ValidExtensions) != null);
			// The fallback checks extensions only and opens no file; empty input or no accepted
			// extension gives an empty list.
			return firstCsv == null ? new List<IInputSource>() : new[] { firstCsv }.ToList();
		}

		private List<IInputSource> GetSolnedorCsvSources(IEnumerable<IInputSource> sources, System.Action<IInputSource> unavailableHandler, System.Action<IInputSource, string, System.Exception> defectHandler)
		{
			// Opens every source with an accepted extension, not just the first, so the cost of
			// reading grows with the number of candidate files.
			return sources.Where(inputSource => IsValidSolnedorCsvSource(inputSource, unavailableHandler, defectHandler)).ToList();
		}

		private bool IsValidSolnedorCsvSource(IInputSource inputSource, System.Action<IInputSource> unavailableHandler, System.Action<IInputSource, string, System.Exception> defectHandler)
		{
			if (InputFilterHelper.GetExtensionIfValid(inputSource.GetSourceName(), _ValidExtensions) != null)
			{
				try
				{
					using (var file = new StreamReader(inputSource.GetInputAsStream(), Encoding.Default))
					{
						string line;
						var lines = new List<string>();
						// Collects at most 10 lines; because ReadLine runs before the count check,
						// one extra line may be consumed but is discarded.
						while ((line = file.ReadLine()) != null && lines.Count < 10)
						{
							lines.Add(line);
						}

						// Hopefully that's enough to confirm it's a Solnedor CSV file.                        
						var containsCorrectData = lines.Count >= 10;
						// A file with fewer than 10 lines is rejected before any header check,
						// even if its first three lines match.
						if (containsCorrectData)
						{
							// Example: "MAP;x", "Model;y", "user name;z" followed by seven more
							// lines passes; every prefix and substring check ignores case, and
							// "NAME" may appear anywhere in the third line.
							containsCorrectData &= lines[0].StartsWith("MAP", System.StringComparison.OrdinalIgnoreCase);
							containsCorrectData &= lines[1].StartsWith("MODEL", System.StringComparison.OrdinalIgnoreCase);
							containsCorrectData &= lines[2].StartsWith("USER", System.StringComparison.OrdinalIgnoreCase);
							containsCorrectData &= lines[2].IndexOf("NAME", System.StringComparison.OrdinalIgnoreCase) >= 0;
						}

						return containsCorrectData;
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
					// FileNotFoundException derives from IOException, so it must be caught before
					// it; both get the same handling.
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
					// Any other exception marks the file as defective rather than unavailable, and
					// the source is still excluded by the false returned below.
					var errorMessage = "Could not read file \"" + inputSource.GetSourceFullName() + "\"";
					Log.Warn(errorMessage, ex);
					defectHandler.Invoke(inputSource, errorMessage, ex);
				}
			}
			return false;
		}


		/// <summary>
		/// Logs a warning with the source's full name and reports it as unavailable; the caller
		/// then returns false.
		/// </summary>
		private static void HandleFailedRead(System.Exception ex, System.Action<IInputSource> unavailableHandler, IInputSource inputSource)
		{
			var errorMessage = "Could not read file \"" + inputSource.GetSourceFullName() + "\"";
			Log.Warn(errorMessage, ex);
			unavailableHandler.Invoke(inputSource);
		}
	}
}
