/*
 * Colors marked text spans in an AvalonEdit document. The constructor turns every position info
 * into two lookups: one from start offset to position and style, and one from line number to the
 * start offsets on that line. ColorizeLine uses the line lookup to find the spans on each drawn
 * line, then restyles each span by its current style. Highlight switches known spans to a chosen
 * style and records their offsets, and ClearHighlights sets those recorded offsets back to
 * Default.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views.OverallViews
{
	public class ImportPreviewHighlighter : DocumentColorizingTransformer
	{
		/// <remarks>
		/// Key: Start Index of Keyword
		/// Value: Keyword Value and Hightlight mode
		/// </remarks>
		private readonly Dictionary<int, KeyValuePair<FilePositionInfo, Style>> _KeyWordLocations;

		/// <summary>
		/// Start offsets that Highlight restyled, kept so ClearHighlights can find them again.
		/// </summary>
		private readonly List<int> _SelectedKeywords = new List<int>();

		/// <remarks>
		/// Key: LineNumber
		/// Value: List of Start Indeces
		/// </remarks>
		private readonly Dictionary<int, List<int>> _LineNumberIndex;

		/// <summary>
		/// Measurement draws blue italic text on light blue, Selection draws bold red text, and
		/// Default draws bold green text.
		/// </summary>
		public enum Style
		{
			Measurement,
			Selection,
			Default
		}

		/// <summary>
		/// Plain positions are indexed first, then each entity's definition and measurement value
		/// positions, and all of them start as Default.
		/// </summary>
		public ImportPreviewHighlighter(
			IEnumerable<KeyValuePair<string, FilePositionInfo>> dictionary,
			Dictionary<Guid, EntityHighlightInformation> entityHighlights)
		{
			_KeyWordLocations = new Dictionary<int, KeyValuePair<FilePositionInfo, Style>>();
			_LineNumberIndex = new Dictionary<int, List<int>>();

			foreach (var kvp in dictionary)
			{
				AddToIndices(kvp.Value);
			}

			foreach (var metaData in entityHighlights)
			{
				metaData.Value.DefinitionPositions.ForEach(AddToIndices);
				metaData.Value.MeasurementValuePositions.ForEach(AddToIndices);
			}
		}

		/// <summary>
		/// A span is identified by its start offset alone, so the first position seen for a start
		/// wins. For two positions starting at 10, the second is dropped from the location map, but
		/// 10 is still listed twice for its line.
		/// </summary>
		private void AddToIndices(FilePositionInfo positionInfo)
		{
			// Every start position unique
			if (!_KeyWordLocations.ContainsKey(positionInfo.Start))
			{
				_KeyWordLocations.Add(positionInfo.Start, new KeyValuePair<FilePositionInfo, Style>(positionInfo, Style.Default));
			}

			var lineNumber = positionInfo.LineNumber;

			if (_LineNumberIndex.ContainsKey(lineNumber))
			{
				_LineNumberIndex[lineNumber].Add(positionInfo.Start);
			}
			else
			{
				_LineNumberIndex.Add(lineNumber, new List<int>());
				_LineNumberIndex[lineNumber].Add(positionInfo.Start);
			}
		}

		protected override void ColorizeLine(DocumentLine line)
		{
			var currentLineNumber = line.LineNumber;

			// An ArgumentOutOfRangeException from ChangeLinePart ends the loop, so any later spans
			// on the same line stay unstyled for this pass.
			try
			{
				if (_LineNumberIndex.ContainsKey(currentLineNumber))
				{
					foreach (var index in _LineNumberIndex[currentLineNumber])
					{
						//Highlightig Preferences
						var locationEntry = _KeyWordLocations[index];
						// The range is in document offsets: Start 40 with Length 5 covers offsets
						// 40 to 45.
						ChangeLinePart(locationEntry.Key.Start, locationEntry.Key.Start + locationEntry.Key.Length,
							element =>
							{
								var typeFace = element.TextRunProperties.Typeface;

								switch (locationEntry.Value)
								{
									case Style.Measurement:
										element.TextRunProperties.SetTypeface(
											new Typeface(typeFace.FontFamily, FontStyles.Italic, FontWeights.Normal,
												typeFace.Stretch));
										element.TextRunProperties.SetForegroundBrush(Brushes.Blue);
										element.TextRunProperties.SetBackgroundBrush(Brushes.LightBlue);
										break;

									case Style.Selection:
										element.TextRunProperties.SetTypeface(new Typeface(typeFace.FontFamily,
											FontStyles.Normal, FontWeights.Bold, typeFace.Stretch));
										element.TextRunProperties.SetForegroundBrush(Brushes.Red);
										break;

									case Style.Default:
									default:
										element.TextRunProperties.SetTypeface(new Typeface(typeFace.FontFamily,
											FontStyles.Normal, FontWeights.Bold, typeFace.Stretch));
										element.TextRunProperties.SetForegroundBrush(Brushes.Green);
										break;
								}
							});
					}
				}
			}
			catch (System.ArgumentOutOfRangeException)
			{
				// catch default exception. is thrown sometimes but doenst affect functionality.
			}
		}

		/// <summary>
		/// Positions whose start offset was never indexed are ignored. The stored position is
		/// replaced by pos, so its length decides the span from now on.
		/// </summary>
		public void Highlight(IEnumerable<FilePositionInfo> positions, Style mode)
		{
			foreach (var pos in positions)
			{
				if (_KeyWordLocations.ContainsKey(pos.Start))
				{
					_KeyWordLocations[pos.Start] = new KeyValuePair<FilePositionInfo, Style>(pos, mode);
					_SelectedKeywords.Add(pos.Start);
				}
			}
		}

		public void ClearHighlights()
		{
			foreach (var pos in _SelectedKeywords)
			{
				_KeyWordLocations[pos] = new KeyValuePair<FilePositionInfo, Style>(_KeyWordLocations[pos].Key, Style.Default);
			}
		}
	}
}
