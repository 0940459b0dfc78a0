/*
 * Exposes a concatenation fragment for editing: PrependID writes through to the model and notifies
 * only on a real change, while IsModifiable is a view-only flag.
 */
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels {
	public class ConcatenationViewModel : ViewModelBase<ConcatenationFragment> {
        #region Fields

        private bool _IsModifiable;

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// The messenger is optional and is handed to the base class; the model is reached through
        /// the base Model property.
        /// </summary>
        public ConcatenationViewModel( ConcatenationFragment model, IMessenger messenger = null ) : base( model, messenger ) {
		}

        #endregion

        #region Public Properties

        public bool IsModifiable {
			get => _IsModifiable;
			set => Set( ref _IsModifiable, value );
		}

		public bool PrependID {
			get => Model.PrependID;
			set {
				// The model is written and the notice raised only when the value differs.
				if( Model.PrependID != value ) {
					Model.PrependID = value;
					RaisePropertyChanged( nameof( PrependID ) );
				}
			}
		}

		#endregion
	}
}
