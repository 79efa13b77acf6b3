using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ELVIRIA.Windows.Client.Infrastructure.Utilities
{
    /// <summary>
    /// Window helpers: finding another program's window, the custom icon and centring.
    /// </summary>
    public static class WinUtils
    {
        [DllImport("user32", EntryPoint = "FindWindow", CharSet = CharSet.Unicode)]
        private static extern IntPtr NativeFindWindow(string className, string windowName);

        /// <summary>
        /// The top-level window of that class and title; IntPtr.Zero when there is none.
        /// </summary>
        public static IntPtr FindWindow(string className, string windowName)
        {
            return NativeFindWindow(className, windowName);
        }

        /// <summary>
        /// Gives the window CustomIcon.ico from the program's folder when that file exists; a
        /// missing or bad file leaves the window's own icon.
        /// </summary>
        public static void LoadCustomIcon(Window window)
        {
            string iconPath = Paths.ApplicationPath + "CustomIcon.ico";
            if (File.Exists(iconPath))
            {
                try
                {
                    window.Icon = BitmapFrame.Create(new Uri(iconPath, UriKind.Absolute), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                }
                catch (Exception e) when (e is IOException || e is NotSupportedException || e is ArgumentException || e is UnauthorizedAccessException)
                {
                }
            }
        }

        /// <summary>
        /// Places the window centred over its parent.
        /// </summary>
        public static void CenterWindow(Window parent, Window window)
        {
            window.Left = parent.Left + (parent.ActualWidth - window.ActualWidth) / 2;
            window.Top = parent.Top + (parent.ActualHeight - window.ActualHeight) / 2;
        }
    }
}
