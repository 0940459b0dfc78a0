/*
 * Exposes a comment fragment for editing: CommentText reads and writes the fragment's comment and
 * raises a notice only on a real change, while IsModifiable is a view flag kept only here.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels {
	public class CommentViewModel : ViewModelBase<CommentFragment> {
		#region Fields

		private readonly CommentFragment _CommentFragment;
		/// <summary>
		/// UI state only; it is not stored in the fragment.
		/// </summary>
		private bool _IsModifiable;

		#endregion

		#region Construction and Destruction

		public CommentViewModel( CommentFragment model ) : base( model ) {
			_CommentFragment = model;
		}

		#endregion

		#region Public Properties

		public bool IsModifiable {
			get => _IsModifiable;
			set => Set( ref _IsModifiable, value );
		}

		public String CommentText {
			get => _CommentFragment.Comment;
			set {
				// An equal value returns early, so no notice is raised and the fragment is left
				// unchanged.
				if( _CommentFragment.Comment == value ) {
					return;
				}
				_CommentFragment.Comment = value;
				RaisePropertyChanged( nameof( CommentText ) );
			}
		}

		#endregion
	}
}
