#region

using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features;

#endregion

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Dialects.RalvaLio
{
	/// <summary>
	///     This parser extends the Solnedor parser to handle reference systems (= alignments)
	/// </summary>
	public class SolnedorAlignmentParserRalvaLio : ISolnedorAlignmentParser
	{
		#region Interface ISolnedorAlignmentParser

		/// <summary>
		///     Analyzes the input data to see if it implements a valid alignment parser dialect and stores
		///     the results (alignment line) in the alignment line parameter.
		/// </summary>
		/// <param name="data"> The complete input data set </param>
		/// <param name="lineNumber"> The line number in the input data where the indetification string was found. </param>
		/// <param name="alignmentLine"> The split input line. </param>
		/// <returns></returns>
		public bool TryGetAlignmentLine(IList<SolnedorDataItem> data, int lineNumber, out string[] alignmentLine)
		{
			// An empty array keeps the out value non-null even when the method returns false.
			alignmentLine = new string[0];

			if (lineNumber >= data.Count)
			{
				return false;
			}

			alignmentLine = data[lineNumber].Split;

			// Callers read fields 1 to 3 (name, type, row count), so at least four fields are
			// required.
			if (alignmentLine.Length < 4)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		///     Extracts the number of child rows to be parsed.
		/// </summary>
		/// <param name="alignmentLine"> the identified alignment line from which to extract that information </param>
		/// <param name="numberOfRftRows"> the number of child rows (RFT) to be consumed </param>
		/// <returns></returns>
		public bool TryGetNumberOfRftRows(string[] alignmentLine, out int numberOfRftRows)
		{
			// Anything that does not parse falls back to -1 and is rejected along with zero.
			numberOfRftRows = alignmentLine[3].ParseInt(-1);
			return numberOfRftRows >= 1;
		}

		/// <summary>
		///     Tries to parse a RFT line which contains the characteristic name and it's bound alignment
		/// </summary>
		/// <param name="item"> The line to be parsed </param>
		/// <param name="characteristicName"> The name of the characteristic that should receive the alignment info </param>
		/// <param name="extensionName"> The name of the extension that should receive the alignment info </param>
		/// <returns></returns>
		private bool TryParseRftRow(SolnedorDataItem item, out string characteristicName, out string extensionName)
		{
			characteristicName = string.Empty;
			extensionName      = string.Empty;

			/*
			 * Example: rft;AB_QS_P_WE_FS_E_Tr_A_07_34_41_02;HM
			 *                      (0)                     (1) 
			 */
			var split = item.Split;
			if (!split[0].Equals("rft", StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			// Fields 1 and 2 are read further down, so a row with fewer than three fields is
			// rejected.
			if (split.Length < 3)
			{
				return false;
			}

			return TryGetCharacteristicName(split, out characteristicName) && TryGetExtensionsName(split, out extensionName);
		}

		/// <summary>
		///     Sets the alignment info on the characteristic
		/// </summary>
		/// <param name="characteristic"> The characteristic to receive the alignment info </param>
		/// <param name="alignmentName"> The name of the alignment </param>
		/// <param name="alignmentType"> The alignment type </param>
		private void SetAlignmentAttributes(InspectionPlanCharacteristic characteristic, string alignmentName, string alignmentType)
		{
			// Both attributes are written on every call, so a later alignment for the same
			// extension overwrites an earlier one.
			characteristic.SetAttribute(2511, alignmentName);
			characteristic.SetAttribute(2297, alignmentType);
		}

		/// <summary>
		///     Populates the output parameter with the name of the characteristic
		/// </summary>
		/// <param name="rftRow"> The split rft row </param>
		/// <param name="characteristicName"> On success, contains the name of the characteristic to add the alignment info to </param>
		/// <returns></returns>
		private bool TryGetCharacteristicName(string[] rftRow, out string characteristicName)
		{
			characteristicName = string.Empty;
			if (string.IsNullOrWhiteSpace(rftRow[1]))
			{
				return false;
			}

			characteristicName = rftRow[1];
			return true;
		}

		/// <summary>
		///     Populates the output parameter with the name of the extension
		/// </summary>
		/// <param name="rftRow"> The split rft row </param>
		/// <param name="extensionName"> On success, contains the name of the extension to add the alignment info to </param>
		/// <returns></returns>
		private bool TryGetExtensionsName(string[] rftRow, out string extensionName)
		{
			extensionName = string.Empty;
			// This fails only when both fields are blank; with one blank the result still holds
			// the dot, e.g. "A07." .
			if (string.IsNullOrWhiteSpace(rftRow[1]) && string.IsNullOrWhiteSpace(rftRow[2]))
			{
				return false;
			}

			// For "rft;A07;HM" this gives "A07.HM", which is looked up as the extension's own name
			// below.
			extensionName = rftRow[1] + "." + rftRow[2];
			return true;
		}

		/// <summary>
		///     Tries to find the specified characteristic in the existing characteristics and returns that. If it doesn't exist
		///     creates a new one.
		/// </summary>
		/// <param name="characteristicName"> The characteristic name to look for </param>
		/// <param name="characteristics"> The already parsed characteristics which we need to search in </param>
		/// <returns></returns>
		private InspectionPlanCharacteristic GetOrCreateCharacteristic(string characteristicName, IList<InspectionPlanCharacteristic> characteristics)
		{
			// The comparison is exact and case-sensitive; a name that differs only in case creates
			// a new characteristic.
			var memberCharacteristic = characteristics.FirstOrDefault(characteristic => characteristic.Path.TypedName.Value.Equals(characteristicName));
			if (memberCharacteristic == null)
			{
				var member = new InspectionPlanCharacteristic
				{
					Uuid = Guid.NewGuid()
				};

				// The new characteristic is named below its own path's parent; it is added to the
				// list so later rows reuse it.
				member.SetName(member.Path.ParentPath, characteristicName);
				characteristics.Add(member);
				return member;
			}

			return memberCharacteristic;
		}

		/// <summary>
		///     Tries to find the specified extension in the existing characteristics and returns that. If it doesn't exist
		///     creates a new one.
		/// </summary>
		/// <param name="extensionName"> The extension name to look for </param>
		/// <param name="parentCharacteristic"> The parent characteristic in which to look for the extension </param>
		/// <param name="characteristics"> The already parsed characteristics which we need to search in </param>
		/// <returns></returns>
		private InspectionPlanCharacteristic GetOrCreateExtension(string extensionName, InspectionPlanCharacteristic parentCharacteristic, IList<InspectionPlanCharacteristic> characteristics)
		{
			// The search covers the whole list and ignores the parent, so an existing
			// characteristic with this name is reused wherever it sits.
			var memberCharacteristic = characteristics.FirstOrDefault(characteristic => characteristic.Path.TypedName.Value.Equals(extensionName));

			if (memberCharacteristic == null)
			{
				var member = new InspectionPlanCharacteristic
				{
					Uuid = Guid.NewGuid()
				};

				// A new extension is placed under the parent characteristic's path.
				member.SetName(parentCharacteristic.Path, extensionName);
				characteristics.Add(member);
				return member;
			}

			return memberCharacteristic;
		}

		/// <summary>
		///     Consumes N lines of input data, where the number of lines to consume is extracted from the alignment line.
		///     Tries to find out if there were characteristics added before, if so adds the alignment data to it, otherwise
		///     creates new characteristics with the alignment name and type and adds those to the passed characteristic list.
		/// </summary>
		/// <param name="data"> The complete data set </param>
		/// <param name="lineNumber"> The line number where the alignment was found </param>
		/// <param name="characteristics"> The list of parsed characteristics to search in and potentially add new ones to </param>
		public void ParseAlignments(IList<SolnedorDataItem> data, int lineNumber, IList<InspectionPlanCharacteristic> characteristics)
		{
			string[] alignmentLine;
			if (!TryGetAlignmentLine(data, lineNumber, out alignmentLine))
			{
				return;
			}

			var alignmentName = alignmentLine[1];
			var alignmentType = alignmentLine[2];

			int numberOfRftRows;
			if (!TryGetNumberOfRftRows(alignmentLine, out numberOfRftRows))
			{
				return;
			}

			// All RFT rows must lie within the data. With 10 lines, alignment at 6 and 3 rows,
			// rows 7 to 9 are read; 4 rows are refused.
			if (lineNumber + numberOfRftRows >= data.Count)
			{
				return;
			}

			for (var i = lineNumber + 1; i <= lineNumber + numberOfRftRows; i++)
			{
				string characteristicName, extensionName;
				// The first row that is not a valid RFT row ends parsing. Rows before it keep the
				// attributes already set.
				if (!TryParseRftRow(data[i], out characteristicName, out extensionName))
				{
					return;
				}

				// The characteristic is created even if only its extension receives the alignment
				// attributes.
				var characteristic = GetOrCreateCharacteristic(characteristicName, characteristics);
				var extension      = GetOrCreateExtension(extensionName, characteristic, characteristics);

				SetAlignmentAttributes(extension, alignmentName, alignmentType);
			}
		}

		#endregion
	}
}
