/*
 * Specializes the property-grid editor view model so that each child editor it creates is again a
 * CsvColumnEditorViewModel, and each instance exposes its model's invariant category name.
 */
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.CsvParser
{
    public class CsvColumnEditorViewModel : EditorViewModel
    {
        #region Construction

        public CsvColumnEditorViewModel(EditorDescriptor editorDescriptor, EditorViewModel parent = null)
            : base(editorDescriptor, parent)
        {

        }

        #endregion

        #region Properties

        public string InvariantCategory
        {
            // Dereferences both Model and its Category, so this getter throws if either is null.
            get { return Model.Category.InvariantName; }
        }

        #endregion

        #region Methods

        protected override EditorViewModel CreateChildEditor(EditorDescriptor editorDescriptor)
        {
            // Passing this as the parent links the child into the editor tree, and nested editors
            // keep this type so they also expose InvariantCategory.
            return new CsvColumnEditorViewModel(editorDescriptor, this);
        }

        #endregion
    }
}
