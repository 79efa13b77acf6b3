using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using ELVIRIA.Windows.Client.Infrastructure.Utilities;
namespace ELVIRIA.Windows.Client.UI.DependencyProperties
{
    /// <summary>
    /// This class represents all WPF attached dependnecy properties associated 
    /// with the Window class.  This class can be used to setup properties on
    /// in markup so they can be used with a WPF style.
    /// </summary>
    public static class WindowProperties
    {
        public static readonly DependencyProperty AdjustRenderingModeProperty = DependencyProperty.RegisterAttached("AdjustRenderingMode", typeof(bool), typeof(WindowProperties), new UIPropertyMetadata(false, new PropertyChangedCallback(OnAdjustRenderingModeChanged)));
        public static readonly DependencyProperty CloseOnEscapeProperty = DependencyProperty.RegisterAttached("CloseOnEscape", typeof(bool), typeof(WindowProperties), new UIPropertyMetadata(false, new PropertyChangedCallback(OnCloseOnEscapeChanged)));
        /// <summary>
        /// This property has no change callback. Its value is read only when a window with
        /// CenterWindow set to true loads.
        /// </summary>
        public static readonly DependencyProperty ParentWindowProperty = DependencyProperty.RegisterAttached("ParentWindow", typeof(Window), typeof(WindowProperties), new UIPropertyMetadata(null));
        public static readonly DependencyProperty CenterWindowProperty = DependencyProperty.RegisterAttached("CenterWindow", typeof(bool), typeof(WindowProperties), new UIPropertyMetadata(false, new PropertyChangedCallback(OnCenterWindowChanged)));

        /// <summary>
        /// Provides a secure method for getting the AdjustRenderingMode property.  
        /// This property indicates whether or not the window will adjust the rendering
        /// mode when TS is detected.
        /// </summary>
        /// <param name="window">The dependency object the property is attached to.</param>
        public static bool GetAdjustRenderingMode(Window window)
        {
            return (bool)window.GetValue(AdjustRenderingModeProperty);
        }

        /// <summary>
        /// Provides a secure method for setting the AdjustRenderingMode property.  
        /// This property indicates whether or not the window will adjust the rendering
        /// mode when TS is detected.
        /// </summary>
        /// <param name="window">The dependency object the property is attached to.</param>
        /// <param name="value">Indicates whether or not the window should adjust the rendering mode when TS is detected.</param>
        public static void SetAdjustRenderingMode(Window window, bool value)
        {
            window.SetValue(AdjustRenderingModeProperty, value);
        }

        /// <summary>
        /// Callbacks fire only when the value changes, so each window holds at most one handler per
        /// property.
        /// </summary>
        private static void OnAdjustRenderingModeChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not windows, and values that are not bools, are ignored.
            if (!(depObj is Window) || !(e.NewValue is bool))
                return;

            Window window = depObj as Window;

            if ((bool)e.NewValue)
            {
                // SourceInitialized fires once, when the window handle is created. This property
                // must therefore be true before the window is shown to have any effect.
                window.SourceInitialized += HandleWindowSourceInitialized;
            }
            else
            {
                window.SourceInitialized -= HandleWindowSourceInitialized;
            }
        }

        private static void HandleWindowSourceInitialized(object sender, EventArgs e)
        {
            // The global is read when the handle is created, so a later change to
            // BypassHardwareRendering does not affect windows that are already open.
            if ((sender is Window) && Globals.BypassHardwareRendering)
            {
                var windowSource =
                    PresentationSource.FromVisual((Window)sender) as HwndSource;
                if (windowSource != null)
                {
                    // This applies only to this window's render target. Other windows keep their
                    // render mode unless they also opt in.
                    windowSource.CompositionTarget.RenderMode =
                        RenderMode.SoftwareOnly;
                }
            }
        }

        /// <summary>
        /// Provides a secure method for getting the CloseOnEscape property.  
        /// This property indicates whether or not the window should close when
        /// the Escape key is pressed.
        /// </summary>
        /// <param name="window">The dependency object the property is attached to.</param>
        public static bool GetCloseOnEscape(Window window)
        {
            return (bool)window.GetValue(CloseOnEscapeProperty);
        }
        
        /// <summary>
        /// Provides a secure method for setting the CloseOnEscape property.  
        /// This property indicates whether or not the window should close when
        /// the Escape key is pressed.
        /// </summary>
        /// <param name="window">The dependency object the property is attached to.</param>
        /// <param name="value">Indicates whether or not the window should close when Escape is pressed.</param>
        public static void SetCloseOnEscape(Window window, bool value)
        {
            window.SetValue(CloseOnEscapeProperty, value);
        }

        private static void OnCloseOnEscapeChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if (!(depObj is Window) || !(e.NewValue is bool))
                return;

            Window window = depObj as Window;

            if ((bool)e.NewValue)
            {
                // KeyUp bubbles, so releasing Escape in any child that leaves the event unhandled
                // closes the window.
                window.KeyUp += HandleWindowKeyUp;
            }
            else
            {
                window.KeyUp -= HandleWindowKeyUp;
            }
        }

        private static void HandleWindowKeyUp(object sender, KeyEventArgs e)
        {
            if (sender is Window && e.Key == Key.Escape)
            {
                ((Window)sender).Close();
            }
        }

        /// <summary>
        /// Provides a secure method for getting the ParentWindow property.  
        /// This property is used when CenterWindow is True.  The specified
        /// parent window will be used to center this window over.
        /// </summary>
        /// <param name="window">The dependency object the property is attached to.</param>
        public static Window GetParentWindow(Window window)
        {
            return (Window)window.GetValue(ParentWindowProperty);
        }
        
        /// <summary>
        /// Provides a secure method for setting the ParentWindow property.  
        /// This property is used when CenterWindow is True.  The specified
        /// parent window will be used to center this window over.
        /// </summary>
        /// <param name="window">The dependency object the property is attached to.</param>
        /// <param name="parentWindow">Indicates the Window to center over.</param>
        public static void SetParentWindow(Window window, Window parentWindow)
        {
            window.SetValue(ParentWindowProperty, parentWindow);
        }

        /// <summary>
        /// Provides a secure method for getting the CenterWindow property.  
        /// This property will be used to indicate that this window should
        /// center itself over its owning window.
        /// </summary>
        /// <param name="window">The dependency object the property is attached to.</param>
        public static bool GetCenterWindow(Window window)
        {
            return (bool)window.GetValue(CenterWindowProperty);
        }
        
        /// <summary>
        /// Provides a secure method for setting the CenterWindow property.  
        /// This property will be used to indicate that this window should
        /// center itself over its owning window.
        /// </summary>
        /// <param name="window">The dependency object the property is attached to.</param>
        /// <param name="value">Indicates whether or not the window should center itself over its opening window.</param>
        public static void SetCenterWindow(Window window, bool value)
        {
            window.SetValue(CenterWindowProperty, value);
        }

        private static void OnCenterWindowChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if (!(depObj is Window) || !(e.NewValue is bool))
                return;

            Window window = depObj as Window;

            if ((bool)e.NewValue)
            {
                // Centering is done on Loaded, after layout. If CenterWindow is set after the
                // window has loaded, nothing happens until it loads again.
                window.Loaded += HandleWindowLoaded;
            }
            else
            {
                window.Loaded -= HandleWindowLoaded;
            }
        }

        private static void HandleWindowLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is Window)
            {
                Window window = (Window)sender;
                // Owner takes precedence over ParentWindow. With neither set, the window keeps its
                // position.
                Window parentWindow = window.Owner ?? GetParentWindow(window);

                if (parentWindow != null)
                {
                    WinUtils.CenterWindow(parentWindow, window);
                }
            }
        }
    }
}
