/*
 * Builds a fixed catalogue of ten feature statement layouts, each with a syntax array and a
 * mapping array for nominal mode and another pair for actual mode. DescriptionAlgorithms filters
 * these descriptions by matching a statement's minor words position by position against the syntax
 * array. It then prefers a description whose syntax length equals the word count. If there is
 * none, it accepts a longer description whose trailing slots are empty. The static constructor
 * creates every instance once, stores each in its public static field and finally lists them all
 * in AllFeatureDescriptions.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.StatementLexer;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Data.Descriptions
{
	public class DmoFeatureDescription : IDmoDefinitionDescription
	{
		/// <summary>
		/// Each of these fields is assigned exactly once by the static constructor.
		/// </summary>
		public static DmoFeatureDescription PointDescr;
		public static DmoFeatureDescription EdgePtDescr;
		public static DmoFeatureDescription CircleDescr;
		public static DmoFeatureDescription ArcDescr;
		public static DmoFeatureDescription CylinderDescr;
		public static DmoFeatureDescription SphereDescr;
		public static DmoFeatureDescription LineDescr;
		public static DmoFeatureDescription PlaneDescr;
		public static DmoFeatureDescription CparlnDescr;
		public static DmoFeatureDescription ConeDescr;

		public static readonly ReadOnlyList<DmoFeatureDescription> AllFeatureDescriptions;

		/// <summary>
		/// The syntax and mapping arrays of one mode are read together index by index. A non-null
		/// syntax entry is a keyword that the word at that position must equal after upper-casing,
		/// so keywords here must be upper-case. A null syntax entry accepts any word. The mapping
		/// entry at the same index is an attribute name or null. Every instance built below
		/// replaces all four empty arrays.
		/// </summary>
		private string[] _DefinitionSyntax = new string[0];
		private string[] _DefinitionMapping = new string[0];

		private string[] _ActualSyntax = new string[0];
		private string[] _ActualMapping = new string[0];

		/// <summary>
		/// The static constructor adds at most a CharFeatureType entry here. Arc, Cylinder and Cone
		/// get none, so their dictionary stays empty.
		/// </summary>
		private Dictionary<string, IPositionalString> _StandardAttributes = new Dictionary<string, IPositionalString>();

		/// <summary>
		/// Private, so the ten instances built in the static constructor are the only ones.
		/// </summary>
		private DmoFeatureDescription() { }

		/// <summary>
		/// Returns the stored array itself. DescriptionAlgorithms uses its length as the number of
		/// words the description expects.
		/// </summary>
		public string[] GetSyntaxDescription(EnumDmoDefinitionMode mode)
		{
			// Every mode other than Nominal uses the actual tables.
			return mode == EnumDmoDefinitionMode.Nominal ? _DefinitionSyntax : _ActualSyntax;
		}

		public string[] GetMappingDescription(EnumDmoDefinitionMode mode)
		{
			return mode == EnumDmoDefinitionMode.Nominal ? _DefinitionMapping : _ActualMapping;
		}

		public Dictionary<string, IPositionalString> StandardAttributes
		{
			get { return _StandardAttributes; }
		}


		/// <summary>
		/// This class defines the basic outfil feature descriptions
		/// </summary>
		static DmoFeatureDescription()
		{
			// One local variable is reused: each block creates a fresh instance, fills its four
			// arrays and assigns it to its static field before the next new. For Point, the words
			// POINT, CART and six values fill all eight slots exactly, and slots 2 to 7 map to
			// XPosition through ZDirection.
			var feature = new DmoFeatureDescription();
			/* Point */

			feature._DefinitionSyntax = new[]
			{
				"POINT",
				"CART",
				null, null, null, null, null, null
			};

			feature._DefinitionMapping = new[]
			{
				null, null,
				"XPosition", "YPosition", "ZPosition", "XDirection", "YDirection", "ZDirection"
			};

			feature._ActualSyntax = new[]
			{
				"POINT",
				"CART",
				null, null, null, null, null, null
			};

			feature._ActualMapping = new[]
			{
				null, null,
				"XPositionActual", "YPositionActual", "ZPositionActual", "XDirectionActual", "YDirectionActual", "ZDirectionActual"
			};

			feature._StandardAttributes.Add("CharFeatureType", new BasicPositionalString("Point"));

			PointDescr = feature;

			// The three trailing slots are null in both syntax and mapping. A statement with only
			// the first eight words can therefore still select this description as longer but
			// unused.
			feature = new DmoFeatureDescription();
			/* Edge point */

			feature._DefinitionSyntax = new[]
			{
				"EDGEPT",
				"CART",
				null, null, null, null, null, null, null, null, null,
			};

			feature._DefinitionMapping = new[]
			{
				null, null,
				"XPosition","YPosition","ZPosition", "XDirection", "YDirection", "ZDirection", null, null, null,
			};

			feature._ActualSyntax = new[]
			{
				"EDGEPT",
				"CART",
				null, null, null, null, null, null, null, null, null,
			};

			feature._ActualMapping = new[]
			{
				null, null,
				"XPositionActual","YPositionActual","ZPositionActual", "XDirectionActual", "YDirectionActual", "ZDirectionActual", null, null, null,
			};

			feature._StandardAttributes.Add("CharFeatureType", new BasicPositionalString("Point"));
			EdgePtDescr = feature;

			// Slot 1 is null in both arrays, so any word there passes and is not mapped, and CART
			// must come third. Example: CIRCLE, any word, CART and seven values give ten words
			// that match all ten slots, with the last value going to Diameter. With only nine
			// words, slot 9 is still mapped, so the description is not picked as longer but
			// unused.
			feature = new DmoFeatureDescription();
			/* Circle */

			feature._DefinitionSyntax = new[]
			{
				"CIRCLE",
				null,
				"CART",
				null, null, null, null, null, null, null
			};

			feature._DefinitionMapping = new[]
			{
				null, null, null,
				"XPosition", "YPosition", "ZPosition", "XDirection", "YDirection", "ZDirection", "Diameter"
			};

			feature._ActualSyntax = new[]
			{
				"CIRCLE",
				null,
				"CART",
				null, null, null, null, null, null, null
			};

			feature._ActualMapping = new[]
			{
				null, null, null,
				"XPositionActual", "YPositionActual", "ZPositionActual",  "XDirectionActual", "YDirectionActual", "ZDirectionActual", "DiameterActual"
			};

			feature._StandardAttributes.Add("CharFeatureType", new BasicPositionalString("Circle"));

			CircleDescr = feature;

			// The layout matches Circle up to Diameter at index 9. The two trailing empty slots
			// let a ten-word statement select this description as longer but unused.
			feature = new DmoFeatureDescription();
			/* Arc */

			feature._DefinitionSyntax = new[]
			{
				"ARC",
				null,
				"CART",
				null, null, null, null, null, null, null, null, null,
			};

			feature._DefinitionMapping = new[]
			{
				null, null, null,
				"XPosition","YPosition","ZPosition", "XDirection", "YDirection", "ZDirection",  "Diameter", null, null,
			};

			feature._ActualSyntax = new[]
			{
				"ARC",
				null,
				"CART",
				null, null, null, null, null, null, null, null, null,
			};

			feature._ActualMapping = new[]
			{
				null, null, null,
				"XPositionActual","YPositionActual","ZPositionActual", "XDirectionActual", "YDirectionActual", "ZDirectionActual", "DiameterActual", null, null,
			};

			ArcDescr = feature;

			feature = new DmoFeatureDescription();
			/* Cylinder */

			feature._DefinitionSyntax = new[]
			{
				"CYLNDR",
				null,
				"CART",
				null, null, null, null, null, null, null
			};

			feature._DefinitionMapping = new[]
			{
				null, null, null,
				"XPosition", "YPosition", "ZPosition", "XDirection", "YDirection", "ZDirection", "Diameter"
			};

			feature._ActualSyntax = new[]
			{
				"CYLNDR",
				null,
				"CART",
				null, null, null, null, null, null, null
			};

			feature._ActualMapping = new[]
			{
				null, null, null,
				"XPositionActual", "YPositionActual", "ZPositionActual",  "XDirectionActual", "YDirectionActual", "ZDirectionActual", "DiameterActual"
			};

			CylinderDescr = feature;

			// The syntax array has seven slots. In the mapping, Diameter sits at index 6, directly
			// after the three position values, and the directions follow it, unlike Circle and
			// Cylinder.
			feature = new DmoFeatureDescription();
			/* Sphere */

			feature._DefinitionSyntax = new[]
			{
				"SPHERE",
				null,
				"CART",
				null, null, null, null
			};

			feature._DefinitionMapping = new[]
			{
				null, null, null,
				"XPosition", "YPosition", "ZPosition", "Diameter",  "XDirection", "YDirection", "ZDirection"
			};

			feature._ActualSyntax = new[]
			{
				"SPHERE",
				null,
				"CART",
				null, null, null, null
			};

			feature._ActualMapping = new[]
			{
				null, null, null,
				"XPositionActual", "YPositionActual", "ZPositionActual",  "DiameterActual", "XDirectionActual", "YDirectionActual", "ZDirectionActual"
			};

			feature._StandardAttributes.Add("CharFeatureType", new BasicPositionalString("Sphere"));

			SphereDescr = feature;

			// Twelve slots, with the last three empty in both arrays, so nine words are enough to
			// select this description as longer but unused.
			feature = new DmoFeatureDescription();
			/* Line */

			feature._DefinitionSyntax = new[]
			{
				"LINE",
				null,
				"CART",
				null, null, null, null, null, null, null, null, null,
			};

			feature._DefinitionMapping = new[]
			{
				null, null, null,
				"XPosition","YPosition","ZPosition", "XDirection", "YDirection", "ZDirection", null, null, null,
			};

			feature._ActualSyntax = new[]
			{
				"LINE",
				null,
				"CART",
				null, null, null, null, null, null, null, null, null,
			};

			feature._ActualMapping = new[]
			{
				null, null, null,
				"XPositionActual","YPositionActual","ZPositionActual", "XDirectionActual", "YDirectionActual", "ZDirectionActual", null, null, null,
			};

			feature._StandardAttributes.Add("CharFeatureType", new BasicPositionalString("Line"));

			LineDescr = feature;

			// Same eight-slot layout as Point; only the keyword and the CharFeatureType value
			// differ.
			feature = new DmoFeatureDescription();
			/* Plane */

			feature._DefinitionSyntax = new[]
			{
				"PLANE",
				"CART",
				null, null, null, null, null, null
			};

			feature._DefinitionMapping = new[]
			{
				null, null,
				"XPosition", "YPosition", "ZPosition", "XDirection", "YDirection", "ZDirection"
			};

			feature._ActualSyntax = new[]
			{
				"PLANE",
				"CART",
				null, null, null, null, null, null
			};

			feature._ActualMapping = new[]
			{
				null, null,
				"XPositionActual", "YPositionActual", "ZPositionActual", "XDirectionActual", "YDirectionActual", "ZDirectionActual"
			};

			feature._StandardAttributes.Add("CharFeatureType", new BasicPositionalString("Plane"));

			PlaneDescr = feature;

			// Two free slots come before CART, so CART is at index 3 and positions start at index
			// 4. Indices 10 to 12 are free and unmapped. The last two slots map to Length and
			// Length2, so a statement with fewer than fifteen words is not selected through the
			// longer-but-unused rule. The feature type reported is Slot.
			feature = new DmoFeatureDescription();
			/* Cparln */

			feature._DefinitionSyntax = new[]
			{
				"CPARLN",
				null, null, 
				"CART",
				null, null, null, null, null, null, null, null, null, null, null
			};

			feature._DefinitionMapping = new[]
			{
				null, null, null, null,
				"XPosition", "YPosition", "ZPosition", "XDirection", "YDirection", "ZDirection", null, null, null, "Length", "Length2",
			};

			feature._ActualSyntax = new[]
			{
				"CPARLN",
				null, null,
				"CART",
				null, null, null, null, null, null, null, null, null, null, null
			};

			feature._ActualMapping = new[]
			{
				null, null, null, null,
				"XPositionActual", "YPositionActual", "ZPositionActual", "XDirectionActual", "YDirectionActual", "ZDirectionActual", null, null, null, "LengthActual", "Length2Actual",
			};

			feature._StandardAttributes.Add("CharFeatureType", new BasicPositionalString("Slot"));

			CparlnDescr = feature;

			// Same layout as Cylinder, except that slot 9 maps to Angle instead of Diameter.
			feature = new DmoFeatureDescription();
			/* Cone */

			feature._DefinitionSyntax = new[]
			{
				"CONE",
				null,
				"CART",
				null, null, null, null, null, null, null
			};

			feature._DefinitionMapping = new[]
			{
				null, null, null,
				"XPosition", "YPosition", "ZPosition", "XDirection", "YDirection", "ZDirection", "Angle"
			};

			feature._ActualSyntax = new[]
			{
				"CONE",
				null,
				"CART",
				null, null, null, null, null, null, null
			};

			feature._ActualMapping = new[]
			{
				null, null, null,
				"XPositionActual", "YPositionActual", "ZPositionActual",  "XDirectionActual", "YDirectionActual", "ZDirectionActual", "AngleActual"
			};

			ConeDescr = feature;

			// Built last, so every field listed here is already set, in declaration order.
			AllFeatureDescriptions = new ReadOnlyList<DmoFeatureDescription>(new[]
				{
					PointDescr,
					EdgePtDescr,
					CircleDescr,
					ArcDescr,
					CylinderDescr,
					SphereDescr,
					LineDescr,
					PlaneDescr,
					CparlnDescr,
					ConeDescr
				}
			);
		}
	}
}
