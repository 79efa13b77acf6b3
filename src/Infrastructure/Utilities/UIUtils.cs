using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ELVIRIA.Windows.Client.Infrastructure.Utilities
{
    /// <summary>
    /// Control helpers for the program's windows.
    /// </summary>
    public static class UIUtils
    {
        /// <summary>
        /// The element of that name under root, or null.
        /// </summary>
        public static UIElement FindUIControl(DependencyObject root, string name)
        {
            FrameworkElement element = root as FrameworkElement;
            return element == null ? null : element.FindName(name) as UIElement;
        }

        /// <summary>
        /// Gives the combo box a MinWidth that fits the text of its longest item.
        /// </summary>
        public static void SetTextualComboBoxMinWidth(ComboBox comboBox)
        {
            Typeface typeface = new Typeface(comboBox.FontFamily, comboBox.FontStyle, comboBox.FontWeight, comboBox.FontStretch);
            double widest = 0;
            foreach (object item in comboBox.Items)
            {
                FormattedText text = new FormattedText(item.ToString(), CultureInfo.CurrentCulture, comboBox.FlowDirection,
                    typeface, comboBox.FontSize, comboBox.Foreground, VisualTreeHelper.GetDpi(comboBox).PixelsPerDip);
                if (text.WidthIncludingTrailingWhitespace > widest)
                {
                    widest = text.WidthIncludingTrailingWhitespace;
                }
            }
            // Room for the padding and the drop-down arrow.
            comboBox.MinWidth = widest + comboBox.Padding.Left + comboBox.Padding.Right + SystemParameters.VerticalScrollBarWidth + 8;
        }

        public static void SetBusyMousePointer()
        {
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public static void RestoreMousePointer()
        {
            Mouse.OverrideCursor = null;
        }
    }
}
