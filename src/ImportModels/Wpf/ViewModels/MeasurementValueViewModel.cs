/*
 * Holds a measurement value string and an optional date, with change notifications raised by MVVM
 * Light's Set.
 */
using System;
using GalaSoft.MvvmLight;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Wpf.ViewModels
{
    public class MeasurementValueViewModel : ViewModelBase
    {
        #region Properties
        private DateTime? _Date;
        public DateTime? Date
        {
            get { return _Date; }
            set { Set(ref _Date, value); }
        }

        /// <summary>
        /// Converts the date to local time and formats it in the current culture's general pattern,
        /// or gives an empty string when there is no date. Setting Date raises no notification for
        /// DateString.
        /// </summary>
        public string DateString => _Date.HasValue ? _Date.Value.ToLocalTime().ToString("G") : "";

        private string _Value;
        public string Value
        {
            get { return _Value; }
            set { Set(ref _Value, value); }
        }
        #endregion
    }
}
