/*
 * Holds one separator choice: its kind, whether it is checked and the character it stands for. The
 * character is fixed by the kind, except for Other, whose character is the stored value.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    public class ColumnCharacteristicPathSeparatorViewModel : ViewModelBase
    {
        #region Ctors

        public ColumnCharacteristicPathSeparatorViewModel(ConstantColumnCharacteristicPathSeparator constantSeparator)
        {
            ConstantColumnCharacteristicPathSeparatorType = constantSeparator;
            // Starts with no custom character, so a new Other entry reports a null Separator until
            // one is set.
            _Separator = null;
        }

        #endregion

        public ConstantColumnCharacteristicPathSeparator ConstantColumnCharacteristicPathSeparatorType { get; set; }

        private bool _IsSelected;

        public bool IsSelected
        {
            get { return _IsSelected; }
            set { Set(ref _IsSelected, value); }
        }

        private char? _Separator;

        /// <summary>
        /// The setter stores the value for every kind, but the getter reads that stored value only
        /// for Other. Setting Separator on Slash, Tab or Space therefore has no effect on what it
        /// returns.
        /// </summary>
        public char? Separator
        {
            get { return GetSeparatorByType(ConstantColumnCharacteristicPathSeparatorType); }
            set { Set(ref _Separator, value); }
        }

        #region Methods

        private char? GetSeparatorByType(ConstantColumnCharacteristicPathSeparator type)
        {
            switch (type)
            {
                case ConstantColumnCharacteristicPathSeparator.Slash:
                    return '/';
                case ConstantColumnCharacteristicPathSeparator.Tab:
                    return '\t';
                case ConstantColumnCharacteristicPathSeparator.Space:
                    return ' ';
                case ConstantColumnCharacteristicPathSeparator.Other:
                    return _Separator;
                default:
                    // Any kind not listed makes reading Separator throw.
                    throw new ArgumentOutOfRangeException(nameof(type));
            }
        }

        #endregion
    }
}
