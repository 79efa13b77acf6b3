/*
 * Adds an attached bool property that gives a TextBlock a tooltip holding its full text only while
 * that text does not fit the block's area. Setting it true hooks the TextBlock's Text changes,
 * SizeChanged, Loaded and Unloaded events, and setting it false unhooks them. Each Text or size
 * change, and each load, measures the text again and replaces or clears the tooltip. Unloading
 * removes every hook but Loaded, so a reloaded block picks up its hooks again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media;
using System.Threading;

namespace ELVIRIA.Windows.Client.UI.DependencyProperties
{
    public static class TextBlockProperties
    {
        /// <summary>
        /// Shared by every TextBlock, this is used to subscribe to and unsubscribe from Text
        /// changes per instance, because TextBlock exposes no TextChanged event.
        /// </summary>
        private static readonly DependencyPropertyDescriptor s_textBlockTextPropertyDescriptor;
        static TextBlockProperties()
        {
            // The default is false, so a TextBlock gets no hooks until the property is set to
            // true.
            AutomaticToolTipEnabled = DependencyProperty.RegisterAttached("AutomaticToolTipEnabled", typeof(bool), typeof(TextBlockProperties), new UIPropertyMetadata(false, new PropertyChangedCallback(OnAutomaticToolTipEnabled)));

            s_textBlockTextPropertyDescriptor =
                DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock));
        }

        public static readonly DependencyProperty AutomaticToolTipEnabled;

        /// <summary>
        /// Provides a secure method for getting the AutomaticToolTipEnabled property.  
        /// This property indicates whether or not the TextBlock should automatically 
        /// show tooltips based on it's trimming state.
        /// </summary>
        /// <param name="textBlock">The dependency object the property is attached to.</param>
        public static bool GetAutomaticToolTipEnabled(TextBlock textBlock)
        {
            return (bool)textBlock.GetValue(AutomaticToolTipEnabled);
        }

        /// <summary>
        /// Provides a secure method for setting the AutomaticToolTipEnabled property.  
        /// This property indicates whether or not the TextBlock should automatically 
        /// show tooltips based on it's trimming state.
        /// </summary>
        /// <param name="textBlock">The dependency object the property is attached to.</param>
        /// <param name="value">Indicates whether tooltip functionality should be enabled.</param>
        public static void SetAutomaticToolTipEnabled(TextBlock textBlock, bool value)
        {
            textBlock.SetValue(AutomaticToolTipEnabled, value);
        }

        private static void OnAutomaticToolTipEnabled(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            TextBlock textBlock = depObj as TextBlock;

            // Attached to anything but a TextBlock, or given a non-bool value, the property has no
            // effect.
            if (textBlock == null || !(e.NewValue is bool))
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                RegisterTextBlock(textBlock);
            }
            else
            {
                UnregisterTextBlock(textBlock);
            }
        }

        private static void RegisterTextBlock(TextBlock textBlock)
        {
            s_textBlockTextPropertyDescriptor.AddValueChanged(textBlock, HandleTextBlockTextChanged);
            textBlock.SizeChanged += HandleTextBlockSizeChanged;
            textBlock.Loaded += HandleTextBlockLoaded;
            textBlock.Unloaded += HandleTextBlockUnloaded;
        }

        private static void UnregisterTextBlock(TextBlock textBlock)
        {
            textBlock.Loaded -= HandleTextBlockLoaded;
            textBlock.Unloaded -= HandleTextBlockUnloaded;
            textBlock.SizeChanged -= HandleTextBlockSizeChanged;
            s_textBlockTextPropertyDescriptor.RemoveValueChanged(textBlock, HandleTextBlockTextChanged);
        }

        private static void HandleTextBlockUnloaded(object sender, RoutedEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;

            if (textBlock != null)
            {
                UnregisterTextBlock(textBlock);
                // Loaded stays, so the TextBlock registers again when it is loaded once more.
                textBlock.Loaded += HandleTextBlockLoaded;
            }
        }

        private static void HandleTextBlockLoaded(object sender, RoutedEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;

            if (textBlock != null)
            {
                // Removing first keeps each handler registered once.
                UnregisterTextBlock(textBlock);
                RegisterTextBlock(textBlock);
                // Measures at once on load, since size and text may have settled before the hooks
                // were in place.
                ModifyTextBlockTooltip(textBlock);
            }
        }

        private static void HandleTextBlockTextChanged(object sender, EventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;

            if (textBlock != null)
            {
                ModifyTextBlockTooltip(textBlock);
            }
        }

        private static void HandleTextBlockSizeChanged(object sender, SizeChangedEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;

            if (textBlock != null)
            {
                ModifyTextBlockTooltip(textBlock);
            }
        }

        /// <summary>
        /// Any tooltip set on the TextBlock elsewhere is overwritten here, either by a new ToolTip
        /// or by null.
        /// </summary>
        private static void ModifyTextBlockTooltip(TextBlock textBlock)
        {
            if (CalculateIsTextTrimmed(textBlock))
            {
                ToolTip textBlockTooltip = new ToolTip();
                textBlockTooltip.Content = textBlock.Text;
                textBlock.ToolTip = textBlockTooltip;
            }
            else
            {
                textBlock.ToolTip = null;
            }
        }

        /// <summary>
        /// Measures the text as a single unwrapped line, then compares that line's width with the
        /// number of whole lines that fit the block's height times its width.
        /// </summary>
        private static bool CalculateIsTextTrimmed(TextBlock textBlock)
        {
           
            var typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle,
                textBlock.FontWeight, textBlock.FontStretch);

            // Without a maximum width, FormattedText lays the text out as one line, so its Width
            // is the full length of the text.
            var formattedText = new FormattedText(
                textBlock.Text,
                Thread.CurrentThread.CurrentCulture,
                textBlock.FlowDirection,
                typeface,
                textBlock.FontSize,
                textBlock.Foreground);

            // Only whole lines count, because the cast truncates. For example, ActualHeight 40,
            // line height 16 and ActualWidth 100 give 2 lines and a capacity of 200, so a 250-wide
            // text counts as trimmed. A block shorter than one line, or one not laid out yet, gets
            // a capacity of 0.
            var width =
                ((int)(textBlock.ActualHeight / formattedText.Height)) *
                textBlock.ActualWidth;

            // An empty text has width 0, so it never gets a tooltip.
            return formattedText.Width > width;
        }
    }
}
