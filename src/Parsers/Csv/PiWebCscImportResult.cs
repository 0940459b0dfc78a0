/*
 * Bundles the outcome of an inspection plan import: the configuration, the resulting plan
 * collection, a caller-supplied Guid-to-Guid mapping, an int-to-ushort lookup table and two column
 * indexes.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv
{
	public class PiWebCscImportResult
	{
		#region Constructors

		public PiWebCscImportResult( Configuration configuration, DataService.Rest.InspectionPlanCollection result,
			Dictionary<System.Guid, System.Guid> guidMapping )
		{
			Configuration = configuration;
			Result = result;
			GuidMapping = guidMapping;
			// The table starts empty, and entries can only be added through the KeyTable
			// dictionary itself.
			KeyTable = new Dictionary<int, ushort>();
			// -1 means no index has been assigned yet through the public setters.
			PathIndex = -1;
			CharPathColumnIndex = -1;
		}

		#endregion

		#region Properties

		public Dictionary<int, ushort> KeyTable { get; }

		public int PathIndex { get; set; }

		public int CharPathColumnIndex { get; set; }

		public Configuration Configuration { get; }

		public DataService.Rest.InspectionPlanCollection Result { get; }

		public Dictionary<System.Guid, System.Guid> GuidMapping { get; }

		#endregion

		#region methods

		public bool ContainsKey( int key )
		{
			return KeyTable.ContainsKey( key );
		}

		public ushort GetValue( int key )
		{
			// The indexer throws KeyNotFoundException for an absent key, so call ContainsKey
			// first.
			return KeyTable[key];
		}

		#endregion
	}
}
