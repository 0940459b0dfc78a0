using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.LegacyHgvXmlParser.Reader
{
	public class LegacyHgvXmlReader
	{
		#region constants

		public const string ChildNameAttribute = "ChildName";
		public const string XPositionAttribute = "XPosition";
		public const string YPositionAttribute = "YPosition";
		public const string ZPositionAttribute = "ZPosition";

		#endregion

		#region methods

		private XmlDocument LoadXmlDocument(string fileName)
		{
			var xmlDocument = new XmlDocument();
			// Without a resolver, external entities and DTDs referenced by the file are not
			// fetched.
			xmlDocument.XmlResolver = null;
			xmlDocument.Load(fileName);
			return xmlDocument;
		}

		/// <summary>
		///     Reads all <see cref="LegacyHgvXmlMeasurement" />s of the given <see cref="XmlDocument" />.
		/// </summary>
		/// <param name="source">The source of the given document.</param>
		/// <param name="importLog">The <see cref="ImportLog" /> used to store information about the read process.</param>
		/// <returns>A collection of all read <see cref="LegacyHgvXmlMeasurement" />s.</returns>
		public List<LegacyHgvXmlMeasurement> ReadXmlDocument(IInputSource source, ImportLog importLog)
		{
			// Only XmlException is caught; missing files or IO errors propagate to the caller.
			try
			{
				XmlDocument document = LoadXmlDocument(source.GetSourceFullName());

				if (!this.VerifyXmlDocument(document, source, importLog))
				{
					return new List<LegacyHgvXmlMeasurement>();
				}

				// An empty list means either an invalid file or no measurements; the log tells
				// which.
				return this.ReadMeasurments(document, importLog);
			}
			catch (XmlException exception)
			{
				importLog.AppendStandardFormatedLogItem(LogState.Error, $"The file '{source.GetSourceFullName()}' is not a valid xml document.");
				importLog.AppendStandardFormatedLogItem(LogState.Error, exception.GetBaseException().Message);

				return new List<LegacyHgvXmlMeasurement>();
			}
		}

		/// <summary>
		///     Checks if a given <see cref="XmlDocument" /> is valid.
		/// </summary>
		/// <param name="doc">The <see cref="XmlDocument" /> to check for validity.</param>
		/// <param name="source">The source of the given document.</param>
		/// <param name="importLog">The <see cref="ImportLog" /> used to store information about the read process.</param>
		/// <returns>True if the <see cref="XmlDocument" /> is valid; else false.</returns>
		private bool VerifyXmlDocument(XmlDocument doc, IInputSource source, ImportLog importLog)
		{
			if (doc == null)
			{
				importLog.AppendStandardFormatedLogItem(LogState.Error, "Cannot read xml import file: " + source.GetSourceFullName());
				return false;
			}

			if (doc.DocumentElement == null)
			{
				importLog.AppendStandardFormatedLogItem(LogState.Error, "Cannot read xml import file: " + source.GetSourceFullName());
				return false;
			}

			// Root name comparison is case-sensitive and ignores namespaces.
			if (!doc.DocumentElement.Name.Equals("MEASUREMENTS"))
			{
				importLog.AppendStandardFormatedLogItem(LogState.Error, "Invalid xml import file: " + source.GetSourceFullName() + ". The root element must be: MEASUREMENTS");
				return false;
			}

			return true;
		}

		/// <summary>
		///     Read all <see cref="LegacyHgvXmlMeasurement" />s of the given document.
		/// </summary>
		/// <param name="doc">The document containing the measurements.</param>
		/// <param name="importLog">The <see cref="ImportLog" /> used to store information about the read process.</param>
		/// <returns>All found <see cref="LegacyHgvXmlMeasurement" />s.</returns>
		private List<LegacyHgvXmlMeasurement> ReadMeasurments(XmlDocument doc, ImportLog importLog)
		{
			var measurements = new List<LegacyHgvXmlMeasurement>();
			// GetElementsByTagName searches all descendants, so MEASUREMENT elements nested at any
			// depth are read, not only direct children of the root.
			var measurementNodes = doc.DocumentElement?.GetElementsByTagName("MEASUREMENT");

			if (measurementNodes == null)
			{
				importLog.AppendStandardFormatedLogItem(LogState.Error, "Cannot read measurments from file.");
				return measurements;
			}

			if (measurementNodes.Count == 0)
			{
				importLog.AppendStandardFormatedLogItem(LogState.Information, "No measurements to import.");
				return measurements;
			}

			foreach (XmlNode measurementNode in measurementNodes)
			{
				LegacyHgvXmlMeasurement measurement = this.ReadMeasurement(measurementNode, importLog);

				if (measurement != null)
				{
					measurements.Add(measurement);
				}
			}

			return measurements;
		}

		/// <summary>
		///     Reads a <see cref="LegacyHgvXmlMeasurement" /> from a given node.
		/// </summary>
		/// <param name="measurementNode">The node containg the measurement data.</param>
		/// <param name="importLog">The <see cref="ImportLog" /> used to store information about the read process.</param>
		/// <returns>The read <see cref="LegacyHgvXmlMeasurement" />.</returns>
		private LegacyHgvXmlMeasurement ReadMeasurement(XmlNode measurementNode, ImportLog importLog)
		{
			// Whitespace text counts as a child node here, so a measurement containing only
			// whitespace passes this check.
			if (!measurementNode.HasChildNodes)
			{
				importLog.AppendStandardFormatedLogItem(LogState.Information, "Empty measurement detected.");
				return null;
			}

			var measurement = new LegacyHgvXmlMeasurement();

			// SelectNodes with a plain name matches direct children only.
			if (!this.TryGetChildNodesFromNode(measurementNode, "HEADER", importLog, out XmlNodeList foundNodes))
			{
				// On header problems a measurement without attributes is still returned and
				// imported, unlike the empty case above which returns null.
				return measurement;
			}

			if (foundNodes.Count > 1)
			{
				importLog.AppendStandardFormatedLogItem(LogState.Information, "Multiple 'HEADER' elements detected. There should be only one element.");
				return measurement;
			}

			// With zero HEADER nodes there are no attributes to read.
			if (foundNodes.Count == 1)
			{
				this.ReadMeasurementAttributes(foundNodes[0], measurement);
			}

			if (!this.TryGetChildNodesFromNode(measurementNode, "MEASDATA", importLog, out foundNodes))
			{
				return measurement;
			}

			// Unlike the HEADER check, this also rejects zero MEASDATA elements, logging the
			// "multiple" message for that case too.
			if (foundNodes.Count != 1)
			{
				importLog.AppendStandardFormatedLogItem(LogState.Information, "Multiple 'MEASDATA' elements detected. There should be only one element.");
				return measurement;
			}

			this.ReadMeasData(foundNodes[0], importLog, measurement);

			return measurement;
		}

		private bool TryGetChildNodesFromNode(XmlNode node, string name, ImportLog importLog, out XmlNodeList foundElements)
		{
			foundElements = node.SelectNodes(name);

			if (foundElements == null)
			{
				importLog.AppendStandardFormatedLogItem(LogState.Information, "Cannot determine '" + name + "' element from document.");
				return false;
			}

			return true;
		}

		/// <summary>
		///     Reads all <see cref="LegacyHgvXmlProperty" />s of a given node.
		/// </summary>
		/// <param name="headerNode">The node containting the measurement properties.</param>
		/// <param name="measurement">The <see cref="LegacyHgvXmlMeasurement" />to add the properties to.</param>
		private void ReadMeasurementAttributes(XmlNode headerNode, LegacyHgvXmlMeasurement measurement)
		{
			if (!headerNode.HasChildNodes)
			{
				return;
			}

			foreach (XmlNode propertyNode in headerNode.ChildNodes)
			{
				if (propertyNode.NodeType != XmlNodeType.Element)
				{
					continue;
				}

				// Only simple elements with exactly one text child become attributes; e.g.
				// <PART>A1</PART> yields PART=A1, while empty or nested elements are skipped.
				if (propertyNode.ChildNodes.Count != 1)
				{
					continue;
				}

				if (propertyNode.FirstChild.NodeType != XmlNodeType.Text)
				{
					continue;
				}

				var propertyName = propertyNode.Name;
				var propertyValue = propertyNode.FirstChild.Value;

				measurement.AddAttribute(propertyName, propertyValue);
				// Runs after the value is stored, so the date or time format is captured only for
				// header elements that also had a usable value.
				this.TryAddLexTypeToMeasurmentAttributes(propertyName, propertyNode.Attributes, measurement);
			}
		}

		/// <summary>
		///     Reads all <see cref="LegacyHgvXmlCharacteristic" />s from the given node.
		/// </summary>
		/// <param name="measDataNode">The Node containing the measurpoints.</param>
		/// <param name="importLog">The <see cref="ImportLog" /> used to store information about the read process.</param>
		/// <param name="measurement">The measurement to store the <see cref="LegacyHgvXmlCharacteristic" />s in.</param>
		private void ReadMeasData(XmlNode measDataNode, ImportLog importLog, LegacyHgvXmlMeasurement measurement)
		{
			if (!measDataNode.HasChildNodes)
			{
				importLog.AppendStandardFormatedLogItem(LogState.Information, "Empty measurement data detected.");
				return;
			}

			XmlNode node = measDataNode.FirstChild;

			// Every sibling is treated as a feature, including whitespace and comment nodes; those
			// have no FEATURENAME and are dropped with a log entry.
			while (node != null)
			{
				LegacyHgvXmlCharacteristic parentCharacteristic = this.CreateParentCharacteristic(node, importLog);

				if (parentCharacteristic != null)
				{
					this.ReadParentCharacteristicContent(node, parentCharacteristic);
					measurement.AddCharacteristic(parentCharacteristic);
				}

				node = node.NextSibling;
			}
		}

		/// <summary>
		///     Creates a parent characteristic from a node.
		/// </summary>
		/// <param name="node">The node containting the parent characteristic.</param>
		/// <param name="importLog">The <see cref="ImportLog" /> used to store information about the read process.</param>
		/// <returns>The read <see cref="LegacyHgvXmlCharacteristic" />.</returns>
		private LegacyHgvXmlCharacteristic CreateParentCharacteristic(XmlNode node, ImportLog importLog)
		{
			XmlNodeList nameNodes = node.SelectNodes("FEATURENAME");

			if (nameNodes == null)
			{
				// SelectNodes on an XmlNode does not return null in practice, so this guards only
				// unusual node types.
				importLog.AppendStandardFormatedLogItem(LogState.Information, "Cannot determine of a measurement data item.");
				return null;
			}

			if (nameNodes.Count == 0)
			{
				importLog.AppendStandardFormatedLogItem(LogState.Information, "No feature name found.");
				return null;
			}

			// On legacy machines, a characteristic can have multiple feature names. In this case the last one is always the name of the measurement point.
			XmlNode nameNode = nameNodes[nameNodes.Count - 1];

			if (!nameNode.HasChildNodes)
			{
				importLog.AppendStandardFormatedLogItem(LogState.Information, "Parent characteristic must have a name.");
				return null;
			}

			if (nameNodes.Count > 1)
			{
				importLog.AppendStandardFormatedLogItem(LogState.Information, "Multiple feature names found. Using last found name: " + nameNode.InnerText);
			}

			// Mixed or element content in FEATURENAME is rejected; only leading text is accepted
			// as the name.
			if (nameNode.FirstChild.NodeType != XmlNodeType.Text)
			{
				importLog.AppendStandardFormatedLogItem(LogState.Information, "Invalid parent characteristic type. 'FEATURENAME' must contain a string.");
				return null;
			}

			if (nameNode.FirstChild.Value.IsNullOrEmpty())
			{
				importLog.AppendStandardFormatedLogItem(LogState.Information, "Empty characteristic names are not allowd.");
				return null;
			}

			return new LegacyHgvXmlCharacteristic(nameNode.FirstChild.Value);
		}

		/// <summary>
		///     Reads a parent characteristics content from a node.
		/// </summary>
		/// <param name="node">The node containting the content.</param>
		/// <param name="parentCharacteristic">The <see cref="LegacyHgvXmlCharacteristic" />to add the read content to.</param>
		private void ReadParentCharacteristicContent(XmlNode node, LegacyHgvXmlCharacteristic parentCharacteristic)
		{
			XmlNode contentNode = node.FirstChild;

			while (contentNode != null)
			{
				// Every FEATURENAME is skipped, including earlier ones ignored for naming, so they
				// never become attributes.
				if (contentNode.Name.Equals("FEATURENAME"))
				{
					contentNode = contentNode.NextSibling;
					continue;
				}

				// Text-valued elements become feature attributes; elements whose first child is an
				// element are axis groups such as NOM. A leading whitespace node makes an element
				// fall into neither branch.
				if (contentNode.NodeType == XmlNodeType.Element && contentNode.HasChildNodes && contentNode.FirstChild.NodeType == XmlNodeType.Text)
				{
					parentCharacteristic.AddAttribute(contentNode.Name, contentNode.FirstChild.Value);
				}
				else if (contentNode.NodeType == XmlNodeType.Element && contentNode.HasChildNodes && contentNode.FirstChild.NodeType == XmlNodeType.Element)
				{
					this.ReadChildCharacteristic(contentNode, parentCharacteristic);
				}

				contentNode = contentNode.NextSibling;
			}
		}

		/// <summary>
		///     Reads all child <see cref="LegacyHgvXmlCharacteristic" />s from a given node.
		/// </summary>
		/// <remarks>
		///     <para>
		///         For each property (e.g. NOM) a <see cref="LegacyHgvXmlCharacteristic" /> will be created inside the
		///         parent <see cref="LegacyHgvXmlCharacteristic" /> . Each property contains it's value for each
		///         <see cref="LegacyHgvXmlCharacteristic" />.
		///     </para>
		///     <para>A <see cref="LegacyHgvXmlCharacteristic" /> for a nominal property is created as follows (example):</para>
		///     <code>
		/// LegacyHgvXmlCharacteristic nomCharacteristic = new LegacyHgvXmlCharacteristic("NOM");
		/// nomCharacteristic.AddAttribute("X", "n/a");
		/// nomCharacteristic.AddAttribute("Y", "n/a");
		/// nomCharacteristic.AddAttribute("Z", "n/a");
		/// </code>
		/// </remarks>
		/// <param name="node">The node containing the child <see cref="LegacyHgvXmlCharacteristic" />s.</param>
		/// <param name="parent">The parent <see cref="LegacyHgvXmlCharacteristic" /> of the child.</param>
		private void ReadChildCharacteristic(XmlNode node, LegacyHgvXmlCharacteristic parent)
		{
			XmlNode contentNode = node.FirstChild;

			while (contentNode != null)
			{
				// Empty axis elements are skipped, so an axis missing in every group produces no
				// child.
				if (contentNode.NodeType == XmlNodeType.Element && contentNode.HasChildNodes && contentNode.FirstChild.NodeType == XmlNodeType.Text)
				{
					// Reusing the existing child by axis name merges values from all groups into
					// one characteristic per axis.
					LegacyHgvXmlCharacteristic characteristic = parent.GetChildcharacteristic(contentNode.Name);
					if (characteristic == null)
					{
						characteristic = new LegacyHgvXmlCharacteristic(contentNode.Name);
						parent.AddChildcharacteristic(characteristic);
					}

					characteristic.AddAttribute(node.Name, contentNode.FirstChild.Value);
					// Stored as an attribute as well as the name so downstream code can read the
					// axis label from the attribute set alone.
					characteristic.AddAttribute(LegacyHgvXmlReader.ChildNameAttribute, contentNode.Name);

					// Positions come only from nominal values, never from measured ones.
					if (node.Name.Equals("NOM"))
					{
						this.AddChildCharacteristicPositionAttribute(characteristic, contentNode.Name, contentNode.FirstChild.Value);
					}
				}

				contentNode = contentNode.NextSibling;
			}
		}

		/// <summary>
		/// Names other than X, Y and Z add no position; comparison is case-sensitive.
		/// </summary>
		private void AddChildCharacteristicPositionAttribute(LegacyHgvXmlCharacteristic characteristic, string name, string value)
		{
			if (name.Equals("X"))
			{
				characteristic.AddAttribute(LegacyHgvXmlReader.XPositionAttribute, value);
				return;
			}

			if (name.Equals("Y"))
			{
				characteristic.AddAttribute(LegacyHgvXmlReader.YPositionAttribute, value);
				return;
			}

			if (name.Equals("Z"))
			{
				characteristic.AddAttribute(LegacyHgvXmlReader.ZPositionAttribute, value);
			}
		}

		private void TryAddLexTypeToMeasurmentAttributes(string elementName, XmlAttributeCollection elementAttributes, LegacyHgvXmlMeasurement measurement)
		{
			if (elementAttributes == null || elementAttributes.Count == 0)
			{
				return;
			}

			XmlNode attribute = elementAttributes.GetNamedItem("lextype");
			// The lextype is kept only for MEASDATE and MEASTIME; on other elements it is ignored.
			// A later header element of the same name overwrites the format.
			if (attribute != null && elementName.Equals("MEASDATE"))
			{
				measurement.MeasurementDateFormat = new ValueOnlyGeneralToken<string>(attribute.Value);
			}

			if (attribute != null && elementName.Equals("MEASTIME"))
			{
				measurement.MeasurementTimeFormat = new ValueOnlyGeneralToken<string>(attribute.Value);
			}
		}

		#endregion
	}
}
