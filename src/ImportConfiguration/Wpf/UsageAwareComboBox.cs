/*
 * Keeps the combo box's Text and the two-way bound SilientText in step while tracking whether the
 * current value came from the user. A user edit copies Text into SilientText and sets IsModified.
 * A new SilientText from the binding overwrites Text and clears IsModified.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf {
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Combobox that observes if the user has specified a different value than the one specified
    /// through binding and can reset to that value.
    /// </summary>
    public class UsageAwareComboBox : ComboBox {

        public static readonly DependencyProperty SilientTextProperty = DependencyProperty.Register("SilientText",
            typeof(string), typeof(UsageAwareComboBox), new FrameworkPropertyMetadata(string.Empty,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string SilientText {
            get => (string)GetValue(SilientTextProperty);
            set => SetValue(SilientTextProperty, value);
        }

        public static readonly DependencyPropertyKey IsModifiedPropertyKey = DependencyProperty.RegisterReadOnly("IsModified",
            typeof(bool), typeof(UsageAwareComboBox), new PropertyMetadata(default(bool)));

        public bool IsModified {
            get => (bool)GetValue(IsModifiedPropertyKey.DependencyProperty);
            private set => SetValue(IsModifiedPropertyKey, value);
        }

        public UsageAwareComboBox() {
            var textProperty = DependencyPropertyDescriptor.FromProperty(TextProperty, typeof(ComboBox));

            // The equality check stops the two listeners from feeding each other: writing Text
            // from SilientText fires this listener with equal values, so IsModified stays false.
            // Example: SilientText is bound to "A" and the user types "AB", so SilientText becomes
            // "AB" and IsModified is true. If the source then sets "A", Text becomes "A" and
            // IsModified is false.
            textProperty?.AddValueChanged(this, (_, _) => {
                // Two nulls count as equal. A null Text against a non-null SilientText counts as a
                // change.
                if ((Text is null && SilientText is null) ||
                        (Text?.Equals(SilientText, StringComparison.Ordinal) ?? false)) {
                    return;
                }

                SilientText = Text;
                IsModified = true;
            });

            var silientTextProperty = DependencyPropertyDescriptor.FromProperty(SilientTextProperty, typeof(UsageAwareComboBox));

            silientTextProperty?.AddValueChanged(this, (_, _) => {
                if ((SilientText is null && Text is null) ||
                        (SilientText?.Equals(Text, StringComparison.Ordinal) ?? false)) {
                    return;
                }

                Text = SilientText;
                IsModified = false;
            });
        }
    }
}
