// Stand-in for the maker's connection library (Zenlelio.WELVIREL.PiWeb.Connection.Models): the connection to a quality database,
// here to the in-memory stand-in server (DataService.Rest.StandInServer) of the connection's service address.
namespace Zenlelio.WELVIREL.PiWeb.Connection.Models {
	using System;
	using DataService.Rest;
	using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
	using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;

	/// <summary>A database server by its service address (the key of its stand-in server) and a display name.</summary>
	public class DatabaseConnection {
		public DatabaseConnection(string serviceAddress, string name = null) {
			ServiceAddress = serviceAddress ?? throw new ArgumentNullException(nameof(serviceAddress));
			Name = name ?? serviceAddress;
		}

		public string ServiceAddress { get; }
		public string Name { get; }

		public override string ToString() => Name;
	}

	/// <summary>An open session with a database: its data-service and raw-data clients.</summary>
	public interface IQualityDatabase : IDisposable {
		IInternalDataServiceRestClient DataServiceRest { get; }
		IRawDataServiceRestClient RawDataServiceRest { get; }
	}

	public interface IQualityDatabaseFactory {
		IQualityDatabase CreateQualityDatabase(DatabaseConnection connection, ILoginRequestHandler loginRequestHandler);
	}

	/// <summary>Opens sessions with the stand-in server of the connection's service address.</summary>
	public class QualityDatabaseFactory : IQualityDatabaseFactory {
		public IQualityDatabase CreateQualityDatabase(DatabaseConnection connection, ILoginRequestHandler loginRequestHandler) {
			if (connection == null) throw new ArgumentNullException(nameof(connection));
			return new QualityDatabase(StandInServer.Get(connection.ServiceAddress));
		}

		sealed class QualityDatabase : IQualityDatabase {
			public QualityDatabase(StandInServer server) {
				DataServiceRest = server;
				RawDataServiceRest = server;
			}

			public IInternalDataServiceRestClient DataServiceRest { get; }
			public IRawDataServiceRestClient RawDataServiceRest { get; }

			public void Dispose() { }
		}
	}

	/// <summary>The factory of models that work without a server (previews, parser tests): it opens no database.</summary>
	public class NullQualityDatabaseFactory : IQualityDatabaseFactory {
		public IQualityDatabase CreateQualityDatabase(DatabaseConnection connection, ILoginRequestHandler loginRequestHandler) =>
			throw new InvalidOperationException("There is no database: the model works without a server.");
	}

	/// <summary>Gives raw-data clients of one connection, opened through the factory (used for settings stored as raw data).</summary>
	public class ConnectionBasedRawDataServiceRestClientFactory {
		readonly DatabaseConnection _Connection;
		readonly IQualityDatabaseFactory _Factory;
		readonly ILoginRequestHandler _LoginRequestHandler;

		public ConnectionBasedRawDataServiceRestClientFactory(DatabaseConnection connection, IQualityDatabaseFactory factory, ILoginRequestHandler loginRequestHandler) {
			_Connection = connection;
			_Factory = factory;
			_LoginRequestHandler = loginRequestHandler;
		}

		/// <summary>Opens a session; the caller disposes it.</summary>
		public IQualityDatabase CreateQualityDatabase() => _Factory.CreateQualityDatabase(_Connection, _LoginRequestHandler);
	}
}
