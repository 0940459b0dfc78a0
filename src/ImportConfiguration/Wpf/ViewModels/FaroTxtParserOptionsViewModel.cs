/*
 * Exposes the file-header delimiter of a FaroTxtFragment, chosen from a fixed list holding ':' and
 * '=', together with the prepend-parent-name flag. Both setters write the model first and then
 * update their backing fields through Set. The constructor picks the initial delimiter: the
 * model's own value when it is in the list, otherwise the first entry. That choice goes through
 * the setter, so an unlisted delimiter in the model is replaced by ':'.
 */
using System.Collections.ObjectModel;

using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
    public class FaroTxtParserOptionsViewModel : ViewModelBase<FaroTxtFragment>
    {
        #region Data members

        private bool _PrependParentCharacteristicNameOnChildren;
        private char _SelectedHeaderVaribleDelimeter;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the FaroTxtParserOptionsViewModel class.
        /// </summary>
        public FaroTxtParserOptionsViewModel(FaroTxtFragment fragment) : base(fragment)
        {
            // Must be filled before SelectInitialHeaderDelimeter runs, because that method looks
            // the model's delimiter up in this list.
            HeaderVariableDelimeters = new ObservableCollection<char>(new[]
            {
                ':',
                '='
            });

            SelectInitialHeaderDelimeter(fragment.FileHeaderDelimeter);

            PrependParentCharacteristicNameOnChildren = fragment.PrependParentCharacteristicNameOnChildren;
        }

        #endregion

        #region Properties

        public ObservableCollection<char> HeaderVariableDelimeters { get; }

        public char SelectedHeaderVariableDelimeter
        {
            get => _SelectedHeaderVaribleDelimeter;
            set
            {
                // The model is written even when the value is unchanged, so the constructor's
                // selection always lands in the fragment.
                Model.FileHeaderDelimeter = value;
                Set(ref _SelectedHeaderVaribleDelimeter, value);
            }
        }

        public bool PrependParentCharacteristicNameOnChildren
        {
            get => _PrependParentCharacteristicNameOnChildren;
            set
            {
                Model.PrependParentCharacteristicNameOnChildren = value;
                Set(ref _PrependParentCharacteristicNameOnChildren, value);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Example: a model delimiter of '=' stays '='. A model delimiter of ';' is not in the
        /// list, so ':' is selected and written back to FileHeaderDelimeter. The Count check leaves
        /// the selection at its default only if the list were empty.
        /// </summary>
        private void SelectInitialHeaderDelimeter(char delimeter)
        {
            if (HeaderVariableDelimeters.Contains(delimeter))
            {
                SelectedHeaderVariableDelimeter = delimeter;
            }
            else if (HeaderVariableDelimeters.Count > 0)
            {
                SelectedHeaderVariableDelimeter = HeaderVariableDelimeters[0];
            }
        }

        #endregion
    }
}
