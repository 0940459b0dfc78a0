/*
 * Registers two routed events for the import options controls and provides helpers to add and
 * remove their handlers. The input event bubbles from the raising element up through its
 * ancestors. The changed event is direct, so it reaches only handlers on the raising element
 * itself.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf {

    using System.Windows;

    public static class ImportOptionsGUIService {
        public static RoutedEvent ImportOptionsGUIInputEvent;
        public static RoutedEvent ImportOptionsChangedEvent;

        /// <summary>
        /// Each helper casts to UIElement, so passing any other DependencyObject throws
        /// InvalidCastException. The Add/Remove…Handler naming pattern lets XAML attach handlers to
        /// these events.
        /// </summary>
        public static void AddImportOptionsGUIInputHandler(DependencyObject o, RoutedEventHandler handler) {
            ((UIElement)o).AddHandler(ImportOptionsGUIInputEvent, handler);
        }

        public static void RemoveImportOptionsGUIInputHandler(DependencyObject o, RoutedEventHandler handler) {
            ((UIElement)o).RemoveHandler(ImportOptionsGUIInputEvent, handler);
        }

        public static void AddImportOptionsChangedHandler(DependencyObject o, RoutedEventHandler handler) {
            ((UIElement)o).AddHandler(ImportOptionsChangedEvent, handler);
        }

        public static void RemoveImportOptionsChangedHandler(DependencyObject o, RoutedEventHandler handler) {
            ((UIElement)o).RemoveHandler(ImportOptionsChangedEvent, handler);
        }

        static ImportOptionsGUIService() {
            // vLFS_Ctrl-0002 Usability ImportOptionsGUIEvent beim Bubbling nicht beenden
            ImportOptionsGUIInputEvent = EventManager.RegisterRoutedEvent("ImportOptionsGUIInput",
                RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ImportOptionsGUIService));
            ImportOptionsChangedEvent = EventManager.RegisterRoutedEvent("ImportOptionsChanged",
                RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ImportOptionsGUIService));
        }
    }
}
