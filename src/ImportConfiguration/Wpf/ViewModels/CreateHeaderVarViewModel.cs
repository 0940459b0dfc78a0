/*
 * Holds the text the user types for a new header variable and turns it into a variable name by
 * encoding it and adding a "$" prefix.
 */
using GalaSoft.MvvmLight;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels {
	public class CreateHeaderVarViewModel : ViewModelBase {
		#region Fields

        private string _UnencodedText = string.Empty;

		#endregion

		#region Public Properties

		public string UnencodedText {
			get => _UnencodedText;
			set {
				if( value == _UnencodedText ) {
					return;
				}

				_UnencodedText = value;
				RaisePropertyChanged( nameof( UnencodedText ) );
			}
		}

        #endregion

        #region Public Methods

        /// <summary>
        /// The "$" is added after encoding, so it is not itself passed through the encoder.
        /// </summary>
        public string ComputeEncodedText() {
			return "$" + SystemVarNameEncoder.EncodeIdentifier( _UnencodedText );
		}

        #endregion
    }
}
