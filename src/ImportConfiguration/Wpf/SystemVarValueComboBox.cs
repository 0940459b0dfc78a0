/*
 * Adds a context menu to a combo box's editable text box with cut, copy, paste and two commands
 * that insert header variable references into the text. The menu and command bindings are set up
 * on Loaded, because the template part they need exists only after the template is applied. One
 * command turns clipboard text into a dollar-prefixed encoded name at the caret. The other opens a
 * dialog and inserts the encoded text it computes.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
    using Zenlelio.WELVIREL.PiWeb.UI.Util;
    using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.Views;

    /// <summary>
    /// ComboBox with additional context menu items for inserting system variable names from clipboard.
    /// </summary>
    public class SystemVarValueComboBox : ComboBox {

        #region Constructor

        public SystemVarValueComboBox() {
            this.Loaded += (o, args) => this.OnLoaded();
        }
        #endregion

        #region Event Handling

        private void OnLoaded() {
            // If the template has no editable text box, no menu or bindings are added.
            var editableTextBox = (TextBox)this.Template.FindName("PART_EditableTextBox", this);
            if (editableTextBox == null) {
                return;
            }

            editableTextBox.ContextMenu = new ContextMenu();
            editableTextBox.ContextMenu.Items.Add(new MenuItem { Command = ApplicationCommands.Cut });
            editableTextBox.ContextMenu.Items.Add(new MenuItem { Command = ApplicationCommands.Copy });
            editableTextBox.ContextMenu.Items.Add(new MenuItem { Command = ApplicationCommands.Paste });
            editableTextBox.ContextMenu.Items.Add(new MenuItem { Command = ImportOptionsCommands.InsertAsHeaderVar });
            editableTextBox.ContextMenu.Items.Add(new Separator());
            editableTextBox.ContextMenu.Items.Add(new MenuItem { Command = ImportOptionsCommands.DefineHeaderVar });

            // The bindings sit on the combo box, so commands raised from the text box's menu
            // bubble up to these handlers. InsertAsHeaderVar is disabled while the clipboard holds
            // no text.
            CommandBindings.Add(new CommandBinding(ImportOptionsCommands.InsertAsHeaderVar, this.ExecuteCommandInsertAsHeaderVar, InsertAsCanExecute));
            CommandBindings.Add(new CommandBinding(ImportOptionsCommands.DefineHeaderVar, this.ExecuteCommandDefineHeaderVar));
        }
        #endregion

        private static void InsertAsCanExecute(object sender, CanExecuteRoutedEventArgs canExecuteRoutedEventArgs) {
            canExecuteRoutedEventArgs.CanExecute =
                ClipboardSecure.ContainsText();
        }

        private void ExecuteCommandInsertAsHeaderVar(object sender, ExecutedRoutedEventArgs executedRoutedEventArgs) {
            // The clipboard is checked again here because it can change after CanExecute ran;
            // empty text inserts nothing.
            if (!ClipboardSecure.ContainsText()) {
                return;
            }

            var headerVarName = ClipboardSecure.GetText();

            if (string.IsNullOrEmpty(headerVarName)) {
                return;
            }

            var editableTextBox = (TextBox)this.Template.FindName("PART_EditableTextBox", this);

            if (editableTextBox is null) {
                return;
            }

            var insertText = "$" + SystemVarNameEncoder.EncodeIdentifier(headerVarName!);
            // The code replaces the selection, collapses it and moves the caret forward by the
            // inserted length, which leaves the caret after the insertion. For example, a caret at
            // 4 with a 6-character insertion ends at 10.
            editableTextBox.SelectedText = insertText;
            editableTextBox.SelectionLength = 0;
            editableTextBox.CaretIndex += insertText.Length;
        }

        private void ExecuteCommandDefineHeaderVar(object sender, ExecutedRoutedEventArgs executedRoutedEventArgs) {
            var viewModel = new ViewModels.CreateHeaderVarViewModel();
            var view = new CreateHeaderVarView { DataContext = viewModel };

            // ShowDialogInterop returns a nullable bool, and only true, a confirmed dialog,
            // inserts text.
            if (true == view.ShowDialogInterop(this)) {
                var editableTextBox = (TextBox)this.Template.FindName("PART_EditableTextBox", this);

                if (editableTextBox is null) {
                    return;
                }

                if (string.IsNullOrEmpty(viewModel.UnencodedText)) {
                    return;
                }

                var insertText = viewModel.ComputeEncodedText();
                // Unlike the clipboard command, this leaves the inserted text selected.
                editableTextBox.SelectedText = insertText;
                editableTextBox.SelectionLength = insertText.Length;
            }
        }
    }
}
