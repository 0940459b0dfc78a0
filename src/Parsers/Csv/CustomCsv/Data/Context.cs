/*
 * Bundles what a parsing flow needs while it walks a CSV table: the table, the inspection plan
 * tree, a reference configuration, an import log and a stack of scopes. The stack always holds at
 * least one scope, so Scope is always readable. PushScope copies the current scope and PopScope
 * returns to the previous one.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.CsvParser;
using RestConfiguration = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Configuration;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data
{
	public class Context
	{
		private readonly Stack<Scope> _ScopeStack;

		public Context(CsvTable table, InspectionPlanTreeItem tree, ImportLog importLog = null)
		{
			Table = table;
			Tree = tree;
			ReferenceConfiguration = new RestConfiguration();
			_ScopeStack = new Stack<Scope>();
			// Without a log argument, a fresh error-type log is created.
			ImportLog = importLog ?? new ImportLog(ImportLogType.Error, string.Empty);
			InitializeScopeStack();
		}

		public Context(CsvTable table, InspectionPlanTreeItem tree, RestConfiguration referenceConfiguration, ImportLog importLog = null)
		{
			Table = table;
			Tree = tree;
			ReferenceConfiguration = referenceConfiguration;
			_ScopeStack = new Stack<Scope>();
			ImportLog = importLog ?? new ImportLog(ImportLogType.Error, string.Empty);
			InitializeScopeStack();
		}

		public CsvTable Table { get; }
		public InspectionPlanTreeItem Tree { get; }
		public RestConfiguration ReferenceConfiguration { get; }
		public Scope Scope => _ScopeStack.Peek();
		public ImportLog ImportLog { get; }

		private void InitializeScopeStack()
		{
			if (_ScopeStack.Count < 1)
			{
				var scope = new Scope();
				_ScopeStack.Push(scope);
			}
		}

		public void PushScope()
		{
			_ScopeStack.Push(new Scope(Scope));
		}

		public Scope PopScope()
		{
			// The root scope is never popped: an extra pop returns it and leaves the stack at one
			// entry.
			return _ScopeStack.Count == 1 ? Scope : _ScopeStack.Pop();
		}
	}
}
