// Stand-in for the WPF drag-and-drop library GongSolutions.Wpf.DragDrop (not served here): the drop-target contract the view models implement.
using System;
using System.Windows;
using System.Windows.Documents;

namespace GongSolutions.Wpf.DragDrop {
	/// <summary>The item being dragged.</summary>
	public interface IDragInfo {
		object SourceItem { get; }
		int SourceIndex { get; }
	}

	/// <summary>Where and how an item is dropped; the target sets <see cref="Effects"/> and the adorner to show.</summary>
	public interface IDropInfo {
		IDragInfo DragInfo { get; }
		object Data { get; }
		int InsertIndex { get; }
		DragDropEffects Effects { get; set; }
		Type DropTargetAdorner { get; set; }
	}

	public interface IDropTarget {
		void DragOver(IDropInfo dropInfo);
		void Drop(IDropInfo dropInfo);
	}

	/// <summary>Shows where an item will be inserted.</summary>
	public class DropTargetInsertionAdorner : Adorner {
		public DropTargetInsertionAdorner(UIElement adornedElement) : base(adornedElement) { }
	}

	public static class DropTargetAdorners {
		public static Type Insert => typeof(DropTargetInsertionAdorner);
	}

	public static class DragDrop {
		public static IDropTarget DefaultDropHandler { get; } = new DefaultDropHandlerImpl();

		/// <summary>Allows moving a dragged item to the insert position.</summary>
		private class DefaultDropHandlerImpl : IDropTarget {
			public void DragOver(IDropInfo dropInfo) {
				if (dropInfo.DragInfo != null) {
					dropInfo.Effects = DragDropEffects.Move;
					dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
				} else {
					dropInfo.Effects = DragDropEffects.None;
				}
			}

			public void Drop(IDropInfo dropInfo) { }
		}
	}
}
