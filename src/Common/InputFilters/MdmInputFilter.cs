/*
 * Finds the first source with an accepted extension that is an MDM XML export, meaning it starts
 * with an XML declaration followed by an MDMExport element. Each candidate is reserved, opened and
 * probed with an XmlReader that reads only its first two nodes. The first match ends the search,
 * so the result holds zero or one source. A failed reservation reports the source as unavailable;
 * any other error is logged and reported as a defect, and the scan continues.
 */
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System;
using System.Security;
using log4net;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.InputFilters
{
	internal class MdmInputFilter : IInputFilter
	{
		private readonly HashSet<string> _ValidExtensions;
		private static readonly ILog _Log = LogManager.GetLogger(nameof(MdmInputFilter));

		public MdmInputFilter(IEnumerable<string> validExtensions)
		{
			if (validExtensions == null)
			{
				throw new ArgumentNullException(nameof(validExtensions));
			}
			_ValidExtensions = new HashSet<string>(validExtensions, System.StringComparer.OrdinalIgnoreCase);
		}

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

			var result = new List<IInputSource>();
			foreach (var inputSource in sources)
			{
				if (InputFilterHelper.GetExtensionIfValid(inputSource.GetSourceName(), _ValidExtensions) != null)
				{
					try
					{
						// The reservation is held while the stream is read and is released when
						// the using block ends, including on continue, break or an exception.
						using (inputSource.ReserveSource())
						{
							using (var stream = inputSource.GetInputAsStream())
							{
								{
									var dataStream = stream;
									var settings = new XmlReaderSettings();
									settings.IgnoreComments = true;
									settings.IgnoreWhitespace = true;
									settings.IgnoreProcessingInstructions = true;
									settings.NameTable = new NameTable();
									using (var reader = XmlReader.Create(dataStream, settings))
									{
										reader.Read();
										// Files without an XML declaration are skipped silently,
										// because only a first node named "xml" leads to the root
										// element check.
										if (String.Equals(reader.LocalName, "xml", System.StringComparison.Ordinal))
										{
											reader.Read();
											if (!String.Equals(reader.LocalName, "MDMExport", System.StringComparison.Ordinal))
											{
												// continue leaves all three using blocks, disposing
												// the reader, the stream and the reservation before
												// the next source.
												continue;
											}
											result.Add(inputSource);
											// Stops after the first MDM export, so any later
											// matching sources are never examined.
											break;
										}
									}
								}
							}
						}
					}
					catch (ReservationFailedException)
					{
						unavailableHandler.Invoke(inputSource);
					}
					catch (Exception ex)
					{
						// Other exceptions, including an XmlException from unreadable content, are
						// logged and passed to the defect handler, and the source is left out.
						var errorMessage = string.Format("Could not read xml file \"{0}\"", inputSource.GetSourceFullName());
						_Log.Warn(errorMessage, ex);
						defectHandler.Invoke(inputSource, errorMessage, ex);
					}
				}
			}
			return result;
		}
	}
}
