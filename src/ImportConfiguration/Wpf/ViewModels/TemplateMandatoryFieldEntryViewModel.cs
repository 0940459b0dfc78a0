/*
 * Wraps one MandatoryFieldEntry for editing. The constructor copies the entry's four values
 * through the property setters. Each setter ignores an equal value; otherwise it writes the new
 * value to both its backing field and the entry, then raises a change notification for that
 * property. The getters read only the backing fields, so later changes made directly on the entry
 * are not picked up.
 */
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.MandatoryFields;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
    public class TemplateMandatoryFieldEntryViewModel : ViewModelBase<MandatoryFieldEntry>
    {
        /// <summary>
        /// The same object passed to the base constructor. It is kept here so the setters can write
        /// to it and MandatoryFieldEntry can return it.
        /// </summary>
        readonly MandatoryFieldEntry _MandatoryFieldEntry;

        string _FieldExpression;
        FieldProperty _FieldProperty;
        ImportMessageType _ImportMessageType;
        bool _IsActiv;

        public TemplateMandatoryFieldEntryViewModel(MandatoryFieldEntry model)
            : base(model)
        {
            _MandatoryFieldEntry = model;

            FieldExpression = _MandatoryFieldEntry.FieldExpression;

            FieldProperty = _MandatoryFieldEntry.FieldProperty;

            ImportMessageType = _MandatoryFieldEntry.ImportMessageType;

            // A value equal to the field default makes the setter return early. For example,
            // IsActiv false leaves the field false and raises nothing, while true writes true back
            // to the entry and raises a notification.
            IsActiv = _MandatoryFieldEntry.IsActiv;
        }

        public MandatoryFieldEntry MandatoryFieldEntry => _MandatoryFieldEntry;

        public string FieldExpression
        {
            get => _FieldExpression;
            set
            {
                // String equality compares contents, so assigning an equal string neither writes
                // to the entry nor raises a notification.
                if (_FieldExpression == value)
                    return;
                // The chained assignment stores the value in the entry and then the same value in
                // the field. The field never reads the entry's property back.
                _FieldExpression = _MandatoryFieldEntry.FieldExpression = value;
                RaisePropertyChanged(nameof(FieldExpression));
            }
        }
        public FieldProperty FieldProperty
        {
            get => _FieldProperty;
            set
            {
                if (_FieldProperty == value)
                    return;
                _FieldProperty = _MandatoryFieldEntry.FieldProperty = value;
                RaisePropertyChanged(nameof(FieldProperty));
            }
        }

        public ImportMessageType ImportMessageType
        {
            get => _ImportMessageType;
            set
            {
                if (_ImportMessageType == value)
                    return;
                _ImportMessageType = _MandatoryFieldEntry.ImportMessageType = value;
                RaisePropertyChanged(nameof(ImportMessageType));
            }
        }
        public bool IsActiv
        {
            get => _IsActiv;
            set
            {
                if (_IsActiv == value)
                    return;
                _IsActiv = _MandatoryFieldEntry.IsActiv = value;
                RaisePropertyChanged(nameof(IsActiv));
            }
        }
    }
}
