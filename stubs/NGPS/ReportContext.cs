// Stand-in for the maker's NGPS library (Zenlelio.WELVIREL.NGPS): the services a report is loaded with. The report engine is not rebuilt; the context only carries the services.
using System.Windows.Threading;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.NGPS {
	/// <summary>Access to files stored in the database, as the host provides it.</summary>
	public interface IDatabaseFileHandling {
	}

	public class ReportContext {
		private ReportContext(Dispatcher dispatcher) {
			Dispatcher = dispatcher;
		}

		public Dispatcher Dispatcher { get; }
		public IDatabaseFileHandling DatabaseFileHandling { get; private set; }
		public IQualityDatabaseFactory QualityDatabaseFactory { get; private set; }
		public bool HasDefaultServices { get; private set; }

		public static ReportContext CreateForCurrentDispatcher() {
			return new ReportContext(Dispatcher.CurrentDispatcher);
		}

		public ReportContext With(IDatabaseFileHandling databaseFileHandling) {
			DatabaseFileHandling = databaseFileHandling;
			return this;
		}

		public ReportContext With(IQualityDatabaseFactory qualityDatabaseFactory) {
			QualityDatabaseFactory = qualityDatabaseFactory;
			return this;
		}

		public ReportContext WithDefaultServices() {
			HasDefaultServices = true;
			return this;
		}
	}
}
