/*
 * Updates a part's upload log file in place: it reads any existing file, splits it into entries,
 * appends the new formatted entry, trims the oldest entries beyond the limit, and writes the whole
 * file back. The model needs a raw data model and a part at the log domain; otherwise
 * InvalidOperationException is thrown. All server calls block on their tasks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportLogging.Models
{
	/// <summary>
	/// Keeps the upload log of an inspection plan: a text file in the raw data of the part at the
	/// upload's log domain, one entry per upload, the newest last, at most a given number of entries.
	/// </summary>
	public static class UploadLogfileHelper
	{
		public const string UploadLogFileName = "UploadLog.txt";
		/// <summary>
		/// Every entry is preceded by this line plus a newline, and the file is split on that same
		/// sequence when read back.
		/// </summary>
		private const string EntrySeparator = "----";

		public static void AppendEntryToInspectionPlan(AbstractInspectionPlanModel model, string source, int maxEntries, UploadLogInformation information)
		{
			var rawDataModel = model.RawDataModel ?? throw new InvalidOperationException("The inspection plan model has no server to keep the upload log.");
			var part = model[information.LogDomain] ?? throw new InvalidOperationException($"No part at the log domain {information.LogDomain}.");
			var target = RawDataTargetEntity.CreateForPart(part.Uuid);

			var entries = new List<string>();
			var existing = rawDataModel.GetRawDataInfoAsync(target, UploadLogFileName).Result;
			if (existing != null)
			{
				var text = Encoding.UTF8.GetString(rawDataModel.GetRawDataAsync(existing).Result.Data ?? new byte[0]);
				// RemoveEmptyEntries drops the empty text before the first separator; entries keep
				// their trailing newline.
				entries.AddRange(text.Split(new[] { EntrySeparator + Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
			}
			entries.Add(FormatEntry(source, information));
			// For example, with a limit of 3, three old entries plus the new one make 4, so one
			// entry, the oldest, is removed. A limit of 0 leaves no entry.
			if (entries.Count > maxEntries)
				entries.RemoveRange(0, entries.Count - maxEntries);

			var data = Encoding.UTF8.GetBytes(string.Concat(entries.Select(entry => EntrySeparator + Environment.NewLine + entry)));
			var now = DateTime.UtcNow;
			rawDataModel.WriteRawDataAsync(new[] {
				new RawData
				{
					Target = target,
					Key = existing?.Key ?? -1,
					KeySpecified = existing != null,
					FileName = UploadLogFileName,
					MimeType = "text/plain",
					Size = data.Length,
					Created = existing?.Created ?? now,
					LastModified = now,
					Data = data
				}
			}).Wait();
		}

		private static string FormatEntry(string source, UploadLogInformation information)
		{
			var text = new StringBuilder();
			// The invariant culture and the round-trip "o" time format give the same header text
			// on every machine.
			text.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0:o} {1} {2} {3}", information.UploadTime, source, information.Status, information.ImportPath));
			foreach (var file in information.SourceFilenames ?? Enumerable.Empty<string>())
				text.AppendLine("File: " + file);
			text.AppendLine(string.Format(CultureInfo.InvariantCulture,
				"Parts: {0} created, {1} updated; characteristics: {2} created, {3} updated; measurements: {4} added, {5} updated; values: {6} added, {7} updated",
				information.PartCreationCount, information.PartUpdateCount, information.CharacteristicCreationCount, information.CharacteristicUpdateCount,
				information.AddedMeasurementCount, information.UpdatedMeasurementCount, information.AddedMeasurementValueCount, information.UpdatedMeasurementValueCount));
			foreach (var log in information.ImportLogs.Values)
			{
				foreach (var entry in log.LogEntries)
					text.AppendLine($"{log.ImportLogType} {entry.State}: {entry.InvariantMessage}");
			}
			return text.ToString();
		}
	}
}
