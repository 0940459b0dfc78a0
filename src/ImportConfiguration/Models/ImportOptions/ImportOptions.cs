/*
 * Binds a parser options type T to the shared settings of ImportOptionsBase. The constructor
 * supplies new default merge options, an empty comment fragment and a new T. It extends the base
 * JSON object with a ParserOptions property in both directions.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.PiWeb.Serialization.Json;
using Zenlelio.WELVIREL.PiWeb.Serialization.Json.Linq;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions
{
	[JsonConverter(typeof(ImportOptionsJsonConverter))]
	public class ImportOptions<T> : ImportOptionsBase where T : ParserOptionsBase, new()
	{
		public T ParserOptions { get; set; }

		/// <summary>
		/// The base constructor rejects null merge options or comment fragments, so fresh instances
		/// are passed; the provider decides ImportFormat.
		/// </summary>
		public ImportOptions(IImportFormatProvider formatProvider) : base(new PiWeb.InspectionPlan.MergeOptions(), new CommentFragment(), formatProvider)
		{
			// The new() constraint on T allows a default parser options instance, so ParserOptions
			// is non-null after construction.
			ParserOptions = new T();
		}

		public override ParserOptionsBase GetParserOptions()
		{
			return ParserOptions;
		}

		#region Json-Serialization

		public override JToken Serialize(Newtonsoft.Json.JsonSerializer serializer)
		{
			var result = base.Serialize(serializer);
			// Added to the JObject the base builds, next to ImportFormat, CommentFragment and
			// MergeOptions.
			result["ParserOptions"] = ParserOptions.ToJSON(serializer);
			return result;
		}

		public override void Deserialize(JToken jToken, Newtonsoft.Json.JsonSerializer serializer)
		{
			base.Deserialize(jToken, serializer);
			var jObject = jToken as JObject;
			if (jObject == null)
				return;
			// Reads back the property Serialize writes into the existing ParserOptions instance;
			// the base part is read first, and non-object tokens stop before this line.
			ParserOptions.FromJSONProperty(jObject, "ParserOptions", serializer);
		}

		#endregion
	}
}
