// Stand-in for the maker's inspection-plan library (Zenlelio.WELVIREL.PiWeb.InspectionPlan): how the online models reach the server of their connection.
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan {
	/// <summary>Opens a database session per call, as the callers of the models do.</summary>
	internal class ServerAccess {
		internal class Content {
			public Api.DataService.Rest.Configuration Configuration;
			public CatalogCollection Catalogs;
			public List<InspectionPlanBase> Entities;
		}

		private readonly IQualityDatabaseFactory _Factory;
		private readonly DatabaseConnection _Connection;
		private readonly ILoginRequestHandler _LoginRequestHandler;

		public ServerAccess(IQualityDatabaseFactory factory, DatabaseConnection connection, ILoginRequestHandler loginRequestHandler) {
			_Factory = factory ?? throw new ArgumentNullException(nameof(factory));
			_Connection = connection;
			_LoginRequestHandler = loginRequestHandler ?? LoginRequestHandlerFactory.CreateWithoutContext();
			RawDataModel = new InspectionPlanRawDataModel(this);
		}

		public InspectionPlanRawDataModel RawDataModel { get; }

		public T Run<T>(Func<IQualityDatabase, T> action) {
			using (var database = _Factory.CreateQualityDatabase(_Connection, _LoginRequestHandler))
				return action(database);
		}

		public void Run(Action<IQualityDatabase> action) {
			Run(database => {
				action(database);
				return 0;
			});
		}

		public Content Load(bool withCharacteristics) {
			return Run(database => {
				var client = database.DataServiceRest;
				var entities = new List<InspectionPlanBase>(client.GetParts(PathInformation.Root, null, ushort.MaxValue, new AttributeSelector(AllAttributeSelection.True)).Result);
				if (withCharacteristics) {
					var partPaths = new[] { PathInformation.Root }.Concat(entities.Select(e => e.Path)).Distinct().ToList();
					foreach (var partPath in partPaths)
						entities.AddRange(client.GetCharacteristics(partPath, null, new AttributeSelector(AllAttributeSelection.True)).Result);
				}
				return new Content {
					Configuration = client.GetConfiguration().Result,
					Catalogs = client.GetAllCatalogs().Result,
					Entities = entities
				};
			});
		}

		/// <summary>The stand-in server keeps no versions, so the version comment goes nowhere.</summary>
		public void WriteEntities(IList<InspectionPlanBase> created, IList<InspectionPlanBase> updated, VersionInfo versionInfo) {
			Run(database => {
				var client = database.DataServiceRest;
				var newParts = created.OfType<InspectionPlanPart>().ToArray();
				var newCharacteristics = created.OfType<InspectionPlanCharacteristic>().ToArray();
				var changedParts = updated.OfType<InspectionPlanPart>().ToArray();
				var changedCharacteristics = updated.OfType<InspectionPlanCharacteristic>().ToArray();
				if (newParts.Length > 0)
					client.CreateParts(newParts).Wait();
				if (changedParts.Length > 0)
					client.UpdateParts(changedParts).Wait();
				if (newCharacteristics.Length > 0)
					client.CreateCharacteristics(newCharacteristics).Wait();
				if (changedCharacteristics.Length > 0)
					client.UpdateCharacteristics(changedCharacteristics).Wait();
			});
		}

		public void WriteCatalogs(IList<Catalog> catalogs) {
			Run(database => database.DataServiceRest.UpdateCatalogs(catalogs.ToArray()).Wait());
		}
	}
}
