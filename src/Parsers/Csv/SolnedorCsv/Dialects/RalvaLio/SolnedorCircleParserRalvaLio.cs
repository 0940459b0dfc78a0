/*
 * Builds the radius child of a circle characteristic. The child copies the circle's attributes, is
 * named from column 1 plus ".R", takes attribute 2100 from column 9 and sets 2101 to "0".
 */
#region

using System;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

#endregion

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Dialects.RalvaLio
{
	internal class SolnedorCircleParserRalvaLio : SolnedorCircleParser
	{
		#region Base Class Member Overrides

		protected override InspectionPlanCharacteristic CreateRadius(InspectionPlanCharacteristic characteristic, string[] line, SolnedorCsvParser dialect)
		{
			var radiusChar = new InspectionPlanCharacteristic
			{
				Uuid       = Guid.NewGuid(),
				Attributes = (Attribute[]) characteristic.Attributes.Clone()
			};

			radiusChar.SetName(characteristic.Path, line[1] + ".R");

			radiusChar[2100] = line[9];
			radiusChar[2101] = "0";

			// Column 15 supplies the tolerance; if ApplyTolerance rejects it, null is returned.
			if (dialect.ApplyTolerance(radiusChar, line[15], SolnedorToleranceType.LinearSizeCirRadius))
			{
				return radiusChar;
			}

			return null;
		}

		#endregion
	}
}
