/*
 * Defines two routed UI commands, each shared as a single static instance, that the import options
 * controls put in context menus and bind to handlers. The static constructor builds each command
 * with a localized menu text and a Ctrl key gesture before any property is first read. Because of
 * that, the properties always return the same objects.
 */
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Forms;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf {

    using Zenlelio.WELVIREL.PiWeb.Common.Localization;

    /// <summary>
    /// Commands supported by the import options controls
    /// </summary>
    public static class ImportOptionsCommands {
        private static readonly RoutedUICommand _InsertAsHeaderVar;
        private static readonly RoutedUICommand _DefineHeaderVar;

        public static RoutedUICommand InsertAsHeaderVar {
            get {
                return _InsertAsHeaderVar;
            }
        }

        public static RoutedUICommand DefineHeaderVar {
            get {
                return _DefineHeaderVar;
            }
        }

        static ImportOptionsCommands() {
            _InsertAsHeaderVar = new RoutedUICommand(ResourceHelper.Get(typeof(
                  ImportOptionsCommands), "InsertAsHeaderVarMenuEntry"),
                "InsertAsHeaderVar", typeof(ImportOptionsCommands));

            var gestureKeys = Keys.I | Keys.Control;
            var gestureText = TypeDescriptor.GetConverter(typeof(Keys)).ConvertToString(gestureKeys);
            _InsertAsHeaderVar.InputGestures.Add(gestureText != null
                ? new KeyGesture(Key.I, ModifierKeys.Control, gestureText)
                : new KeyGesture(Key.I, ModifierKeys.Control));

            _DefineHeaderVar = new RoutedUICommand(ResourceHelper.Get(typeof(
                  ImportOptionsCommands), "DefineHeaderVarMenuEntry"),
                "DefineHeaderVar", typeof(ImportOptionsCommands));

            // This repeats the same pattern for Ctrl+D and reuses gestureKeys and gestureText from
            // the first command.
            gestureKeys = Keys.D | Keys.Control;
            gestureText = TypeDescriptor.GetConverter(typeof(Keys)).ConvertToString(gestureKeys);
            _DefineHeaderVar.InputGestures.Add(gestureText != null
                ? new KeyGesture(Key.D, ModifierKeys.Control, gestureText)
                : new KeyGesture(Key.D, ModifierKeys.Control));
        }
    }
}
