/*
 * Shared base for import option sets: it holds the import format, a comment fragment and merge
 * options, and writes and reads them as a JSON object through the Serialize and Deserialize pair
 * that subclasses extend. Assign copies another option set by round-tripping it through JSON,
 * removing chosen top-level properties first. ImportFormat is set only in the constructor. It is
 * written to JSON as an identifier but never read back.
 */
#region Usings

using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Json;
using Zenlelio.WELVIREL.PiWeb.Serialization.Json.Linq;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;

#endregion

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions
{


	[JsonConverter(typeof(ImportOptionsJsonConverter))]
	public abstract class ImportOptionsBase : IJsonLinqSerializable
	{
		public const string FileExtension = ".ImportOptions";
		public const string InnerFileName = "Options.json";
		public const string MimeType = "application/x-zenlelio-piweb-importoptions";

		public AbstractImportFormat ImportFormat { get; private set; }
		public CommentFragment CommentFragment { get; private set; }
		public MergeOptions MergeOptions { get; private set; }

		/// <summary>
		/// Null merge options or comment fragments throw ArgumentNullException; the format is
		/// fetched from the provider once, here.
		/// </summary>
		protected ImportOptionsBase(MergeOptions mergeOptions, CommentFragment commentFragment, IImportFormatProvider formatProvider)
		{
			if (mergeOptions == null)
				throw new ArgumentNullException(nameof(mergeOptions));
			if (commentFragment == null)
				throw new ArgumentNullException(nameof(commentFragment));

			MergeOptions = mergeOptions;
			CommentFragment = commentFragment;

			ImportFormat = formatProvider.GetFormat();
		}

		/// <summary>
		/// Copies other into this instance by serializing it with a fresh serializer, removing the
		/// properties for each flag passed as false, then deserializing the remaining JSON into
		/// this. For example, with assignMergeOptions false, the JSON has no MergeOptions property,
		/// so the other instance's merge options are never passed to this one.
		/// </summary>
		public void Assign(ImportOptionsBase other, bool assignMergeOptions, bool assignAttributeDefinitions, bool assignPathRules)
		{
			var serializer = JsonSerializationHelper.CreateSerializer();
			// ValidateAsSerializationObject supplies the object form on which Remove works by
			// property name.
			var otherAsJsonSerializable = other.ToJSON(serializer).ValidateAsSerializationObject();

			if (!assignMergeOptions)
				otherAsJsonSerializable.Remove("MergeOptions");

			if (!assignAttributeDefinitions)
				otherAsJsonSerializable.Remove("MappingFragment");

			if (!assignPathRules)
				otherAsJsonSerializable.Remove("PathRuleFragment");

			this.FromJSON(otherAsJsonSerializable, serializer);
		}

		public abstract ParserOptionsBase GetParserOptions();

		#region Json-Serialization

		public virtual JToken Serialize(Newtonsoft.Json.JsonSerializer serializer)
		{
			return new JObject
			{
				["ImportFormat"] = ImportFormat.FormatIdentifier,
				["CommentFragment"] = CommentFragment.ToJSON(serializer),
				["MergeOptions"] = MergeOptions.ToJSON(serializer)
			};
		}

		public virtual void Deserialize(JToken jToken, Newtonsoft.Json.JsonSerializer serializer)
		{
			var jObject = jToken as JObject;
			// A token that is not a JSON object leaves every setting unchanged.
			if (jObject == null)
				return;
			CommentFragment.FromJSONProperty(jObject, "CommentFragment", serializer);
			MergeOptions.FromJSONProperty(jObject, "MergeOptions", serializer);
		}

		#endregion
	}
}
