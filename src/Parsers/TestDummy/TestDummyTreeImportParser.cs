using System.Globalization;
using System.Collections.Generic;
using System.ComponentModel;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.MandatoryFields;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.TestDummy
{
	/// <summary>
	/// Parser of the integrated interim test format
	/// </summary>
	public class TestDummyTreeImportParser : TreeImportParserBase
	{
		/// <summary>
		/// Gets the supported entity roles for the user interface.
		/// </summary>
		public static readonly string[] SupportedEntityRoles = new string[] {"Feature", "FeatureCharacteristic"};

		/// <summary>
		/// Initializes a new instance of the <see cref="TestDummyTreeImportParser"/> class.
		/// </summary>
		public TestDummyTreeImportParser(IInputSource inputSource, Configuration referenceConfiguration, CatalogCollection referenceCatalogs, TestDummyParserOptions options)
			: base(inputSource, referenceConfiguration, referenceCatalogs)
		{
			// A null options argument falls back to default options, so the later MappingFragment
			// and MandatoryFieldFragment accesses have an object to work on.
			TestDummyParserOptions = options ?? new TestDummyParserOptions();
		}

		/// <summary>
		/// Gets the parser options.
		/// </summary>
		/// <value>
		/// The parser options.
		/// </value>
		private TestDummyParserOptions TestDummyParserOptions { get; }

		/// <summary>
		/// Method which performs the actual parsing of the given input.
		/// </summary>
		/// <param name="context">The import context.</param>
		/// <param name="sources">The input sources from which the data should be parsed.</param>
		/// <param name="importLog">The log in which to create log entries.</param>
		/// <param name="e">The arguments to react dynamically with cancel request</param>
		/// <param name="generateHighlightInformation">Request hint, if the highlight information should be generated or not.</param>
		/// <param name="notifier">The notifier for progress notifications.</param>
		/// <returns>
		/// A <see cref="TreeDataImage" /> object.
		/// </returns>
		protected override TreeDataImage DoParse(IImportContext context, IReadOnlyCollection<IInputSource> sources, ImportLog importLog, CancelEventArgs e = null, bool generateHighlightInformation = false, INotifier notifier = null)
		{
			var treeDataImage = new TreeDataImage();

			// Builds a fixed tree regardless of the input source: a part, a characteristic MP1
			// with children X, Y and Z, and two measurements.
			var rootItem = new InspectionPlanTreeItem(InspectionPlanItemType.Part, "Root");
			rootItem.Attributes[9998] = "blub";

			var item = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, "MP1");

			var itemX = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, "X");

			var itemY = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, "Y");
			itemY.Attributes[9998] = "blub";
			itemY.Attributes[2022] = "hkjsf";
			// An attribute value can itself be a dictionary keyed by attribute keys; Y and Z
			// differ only in the entry for 13501.
			itemY.Attributes[13020] = new Dictionary<ushort, object> {
				{4092, "X123"},
				{4093, "Foobar"},
				{13501, "Y"},
			};

			var itemZ = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, "Z");
			itemZ.Attributes[9998] = "blub";
			itemZ.Attributes[13020] = new Dictionary<ushort, object> {
				{4092, "X123"},
				{4093, "Foobar"},
				{13501, "Bah"},
			};
			itemZ.Attributes[2022] = "Rah";

			var measurement = new MeasurementTreeItem();
			measurement.Attributes[8] = new Dictionary<ushort, object> {
				{4092, "X123"},
				{4093, "Foobar"},
				{9898, "Bah"},
			};
			measurement.Attributes[9998] = "blub";


			var measurement2 = new MeasurementTreeItem();
			measurement.Attributes[8] = new Dictionary<ushort, object> {
				{4092, "X123"},
				{4093, "Foobar"},
				{9898, "Bah"},
			};
			measurement.Attributes[9998] = "blub";

			var mv1 = new MeasurementValueTreeItem(20);

			//test entity role:
			item.AddEntityRole("Feature");

			// Templates are initialized here so that the TemplateAttributeMapper below has
			// "Comment" values to map.
			itemY.AttributeTemplates.Initialize("Comment", new BasicPositionalString("Hallo Welt!", (FilePositionInfo)null));
			mv1.AttributeTemplates.Initialize("Comment", new BasicPositionalString("Strange world", (FilePositionInfo)null));
			mv1.Attributes[9998] = "blub";

			rootItem.AddChild(item);

			item.AddChild(itemX);
			item.AddChild(itemY);
			item.AddChild(itemZ);

			rootItem.AddMeasurement(measurement);
			// The measured value is keyed by item MP1, so it belongs to that characteristic.
			measurement.MeasurementValues.Add(item, mv1);
			// The second measurement is added with no measured values.
			rootItem.AddMeasurement(measurement2);

			treeDataImage.InspectionPlanTreeRoot = rootItem;

			// Order matters: template mapping runs first, so the mandatory field check sees mapped
			// attributes, and path rules run last on the complete tree.
			new TemplateAttributeMapper(treeDataImage, TestDummyParserOptions.MappingFragment.Mappings, ReferenceConfiguration, ReferenceCatalogs, TestDummyParserOptions.MappingFragment.Automap, null, importLog).Run(null);

			new MandatoryFieldsHandler(TestDummyParserOptions.MandatoryFieldFragment.MandatoryFields, treeDataImage.InspectionPlanTreeRoot, CultureInfo.InvariantCulture, importLog).CheckMandatoryFields();

			var pathInformation = context.GetTargetPath();

			// With an empty rule list, only the context target path and the
			// always-create-parent-part policy shape the tree; the handler's returned root
			// replaces the original.
			treeDataImage.InspectionPlanTreeRoot = new PathRuleHandler(pathInformation, CreateParentPartPolicy.AlwaysCreateParentPart, new List<PathRule>(), false, CultureInfo.InvariantCulture, importLog).ApplyPathRules(treeDataImage.InspectionPlanTreeRoot);

			return treeDataImage;
		}
	}
}
