// Stand-in for the maker's inspection-plan library (Zenlelio.WELVIREL.PiWeb.InspectionPlan): the in-memory model and the models loaded from the server.
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan {
	/// <summary>A model in memory only, filled by Add and AddRange.</summary>
	public class OfflineInspectionPlanModel : WritableInspectionPlanModel {
		public OfflineInspectionPlanModel(IQualityDatabaseFactory qualityDatabaseFactory, Api.DataService.Rest.Configuration configuration = null, CatalogCollection catalogs = null)
			: base(qualityDatabaseFactory, configuration, catalogs) {
		}

		public void Add(IInspectionPlanEntity entity) {
			Store(SimpleInspectionPlanEntity.From(entity));
		}

		public void AddRange(IEnumerable<IInspectionPlanEntity> entities) {
			foreach (var entity in entities)
				Add(entity);
		}
	}

	/// <summary>The inspection plan of a server: parts and characteristics, loaded by Connect.</summary>
	public class InspectionPlanModel : WritableInspectionPlanModel {
		public InspectionPlanModel(IQualityDatabaseFactory qualityDatabaseFactory) : base(qualityDatabaseFactory) {
		}

		/// <summary>When false the model never reads from the server.</summary>
		public bool AutoFetch { get; set; } = true;

		public void Connect(DatabaseConnection connection, ILoginRequestHandler loginRequestHandler) {
			ConnectTo(connection, loginRequestHandler, true);
		}

		/// <summary>Fills the model with the given entities, configuration and catalogs; with a connection and AutoFetch the server's plan is loaded instead.</summary>
		public void Initialize(DatabaseConnection connection, Api.DataService.Rest.Configuration configuration, CatalogCollection catalogs, IEnumerable<InspectionPlanBase> entities) {
			if (connection != null && AutoFetch) {
				Connect(connection, null);
				return;
			}
			Clear();
			Connection = connection;
			Configuration = configuration ?? new Api.DataService.Rest.Configuration();
			Catalogs = catalogs ?? new CatalogCollection();
			foreach (var entity in (entities ?? Enumerable.Empty<InspectionPlanBase>()).OrderBy(e => e.Path.Count))
				Store(entity.ToSimpleInspectionPlanEntity(Configuration, Catalogs));
		}
	}

	/// <summary>The part tree of a server (no characteristics), with configuration and catalogs, loaded by Connect.</summary>
	public class PartsOnlyInspectionPlanModel : WritableInspectionPlanModel {
		public PartsOnlyInspectionPlanModel(IQualityDatabaseFactory qualityDatabaseFactory) : base(qualityDatabaseFactory) {
		}

		public void Connect(DatabaseConnection connection, ILoginRequestHandler loginRequestHandler) {
			ConnectTo(connection, loginRequestHandler, false);
		}
	}
}
