using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportData
{
	public class DataImage
	{
		#region Fields

		public List<DataMeasurement> Measurements = new List<DataMeasurement>();
		public DataService.Rest.InspectionPlanCollection InspectionPlan = new DataService.Rest.InspectionPlanCollection();
		public List<RawData> RawDataList = new List<RawData>();
		public readonly Dictionary<Guid, EntityHighlightInformation> Highlightings = new Dictionary<Guid, EntityHighlightInformation>();
		public readonly MultiDictionary<string, FilePositionInfo> Keywords = new MultiDictionary<string, FilePositionInfo>();

		public Configuration Configuration;
		public CatalogCollection Catalogs;

		public Dictionary<ushort, string> AttributesToBeConcatenated = new Dictionary<ushort, string>();

		#endregion

		#region Properties

		/// <summary>
		/// Gets an instance of empty dataimage
		/// </summary>
		public static DataImage Empty
		{
			get
			{
				// Each call builds a new instance, so callers may change it freely. Unlike new
				// DataImage(), Configuration and Catalogs are not null here.
				var dataImage = new DataImage
				{
					Configuration = new Configuration(),
					Catalogs = new CatalogCollection()
				};

				return dataImage;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// determines whether the dataimage contains data or not
		/// </summary>
		/// <returns>True if the dataimage is completely empty</returns>
		public bool IsEmpty()
		{
			// Keywords, Highlightings, Configuration, Catalogs and AttributesToBeConcatenated are
			// ignored here.
			return (InspectionPlan.Count == 0) && (Measurements.Count == 0) && (RawDataList.Count == 0);
		}

		/// <summary>
		/// Takes all the data from another dataimage an adds it to this one.
		/// </summary>
		/// <param name="newData">the parsed data to add</param>
		public void AddDataFromImage(DataImage newData)
		{
			// Configuration, Catalogs and AttributesToBeConcatenated of the other image are not
			// taken over.
			InspectionPlan.AddRange(newData.InspectionPlan);
			Measurements.AddRange(newData.Measurements);
			RawDataList.AddRange(newData.RawDataList);

			foreach (var keywordEntry in newData.Keywords.KeyValues)
			{
				Keywords.AddRange(keywordEntry.Key, keywordEntry.Value);
			}

			foreach (var dataEntry in newData.Highlightings)
			{
				EntityHighlightInformation dataInfo;
				// Highlight information for a Guid already present is merged into the existing
				// entry rather than replacing it.
				if (!Highlightings.TryGetValue(dataEntry.Key, out dataInfo))
				{
					dataInfo = new EntityHighlightInformation();
					Highlightings[dataEntry.Key] = dataInfo;
				}

				dataInfo.Add(dataEntry.Value);
			}
		}

		#endregion
	}
}
