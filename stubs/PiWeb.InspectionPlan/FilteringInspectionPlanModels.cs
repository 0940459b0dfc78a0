// Stand-in for the maker's inspection-plan library (Zenlelio.WELVIREL.PiWeb.InspectionPlan): views over other models that show part of their entities.
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan {
	/// <summary>Base of the views: everything comes from the source model, the view only decides what passes.</summary>
	public abstract class InspectionPlanModelView : AbstractInspectionPlanModel {
		protected InspectionPlanModelView(AbstractInspectionPlanModel source) : base(source?.QualityDatabaseFactory) {
			Source = source ?? throw new ArgumentNullException(nameof(source));
		}

		protected AbstractInspectionPlanModel Source { get; }

		public override Api.DataService.Rest.Configuration Configuration => Source.Configuration;
		public override CatalogCollection Catalogs => Source.Catalogs;
		public override DatabaseConnection Connection => Source.Connection;
		public override bool IsConnected => Source.IsConnected;
		public override InspectionPlanRawDataModel RawDataModel => Source.RawDataModel;

		protected abstract bool Passes(PathInformation path);

		public override IInspectionPlanEntity this[PathInformation path] => path != null && Passes(path) ? Source[path] : null;

		public override IInspectionPlanEntity this[Guid uuid] {
			get {
				var entity = Source[uuid];
				return entity != null && Passes(entity.Path) ? entity : null;
			}
		}

		public override IEnumerable<IInspectionPlanEntity> GetChildren(PathInformation path) {
			return Source.GetChildren(path).Where(e => Passes(e.Path)).ToList();
		}
	}

	/// <summary>Shows the filter's root with the parts above it and everything below it.</summary>
	public class FilteringInspectionPlanModel : InspectionPlanModelView {
		private readonly PathInformation _Root;

		public FilteringInspectionPlanModel(AbstractInspectionPlanModel source, Filter filter) : base(source) {
			_Root = filter?.Root ?? PathInformation.Root;
		}

		protected override bool Passes(PathInformation path) => path.StartsWith(_Root) || _Root.StartsWith(path);
	}

	/// <summary>Shows the entities of a merge that belong to the chosen display modes (with the parts above them).</summary>
	public class FilteredMergingInspectionPlanModel : InspectionPlanModelView {
		private readonly MergingInspectionPlanModel _Merge;

		public FilteredMergingInspectionPlanModel(MergingInspectionPlanModel merge) : base(merge) {
			_Merge = merge;
		}

		/// <summary>When false every entity is shown, whatever the display modes.</summary>
		public bool HideFilteredItems { get; set; }
		public bool ShowAllInspectionPlanEntities { get; set; } = true;
		public MerginModelDisplayModes DisplayModes { get; set; } = MerginModelDisplayModes.None;
		/// <summary>Paths of characteristics that the import no longer measures.</summary>
		public HashSet<PathInformation> DroppedPaths { get; set; } = new HashSet<PathInformation>();

		protected override bool Passes(PathInformation path) {
			if (!HideFilteredItems || ShowAllInspectionPlanEntities || path.IsRoot)
				return true;
			return IsShown(path) || Source.EnumerateDescendants(path, EnumerationMode.Recursive).Any(e => IsShown(e.Path));
		}

		private bool IsShown(PathInformation path) {
			return (DisplayModes & ModeOf(path)) != 0;
		}

		private MerginModelDisplayModes ModeOf(PathInformation path) {
			if (DroppedPaths != null && DroppedPaths.Contains(path))
				return MerginModelDisplayModes.OnlyDropped;
			var baseEntity = _Merge.GetBaseEntity(path);
			var overlayEntity = _Merge.OverlayModel?[path];
			if (baseEntity == null)
				return MerginModelDisplayModes.OnlyNew;
			if (overlayEntity == null)
				return MerginModelDisplayModes.OnlyUnchangedNotInFile;
			var merged = _Merge[path];
			return merged.GetAllAttributes().Any(a => !_Merge.IsEqual(a, baseEntity)) || baseEntity.GetAllAttributes().Any(a => !_Merge.IsEqual(a, merged))
				? MerginModelDisplayModes.OnlyModified
				: MerginModelDisplayModes.OnlyUnchangedInFile;
		}
	}
}
