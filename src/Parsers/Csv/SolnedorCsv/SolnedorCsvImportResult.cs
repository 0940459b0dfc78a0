/*
 * Holds the output of a Solnedor CSV import: an inspection plan collection, string header
 * variables grouped by path, and actions stored under integer priorities for later use.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv
{
	public class SolnedorCsvImportResult
	{
		/// <summary>
		/// The properties have no setters, so callers fill these collections but cannot replace
		/// them or find them null.
		/// </summary>
		public SolnedorCsvImportResult()
		{
			this.HeaderVariables = new Dictionary<PathInformation, Dictionary<string, string>>();
			this.InspectionPlan = new DataService.Rest.InspectionPlanCollection();
			this.DeferedImportActions = new MultiDictionary<int, Action>();
		}
		
		public DataService.Rest.InspectionPlanCollection InspectionPlan { get; }

		public MultiDictionary<int, Action> DeferedImportActions { get; }

		public Dictionary<PathInformation, Dictionary<string, string>> HeaderVariables { get; }
		
		/// <summary>
		/// This only stores the action under its priority and does not run it.
		/// </summary>
		public void AddDeferedImportAction(int prio, Action action)
		{
			this.DeferedImportActions.Add(prio, action);
		}
	}
}
