using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Markup;
using ELVIRIA.Windows.Client.Infrastructure.Log;

namespace ELVIRIA.Windows.Client.Infrastructure.Utilities
{
    /// <summary>
    /// Program-wide settings and facts about the session the program runs in.
    /// </summary>
    public static class AppUtils
    {
        private const int SM_REMOTESESSION = 0x1000;
        private const int UOI_NAME = 2;

        [DllImport("user32")]
        private static extern int GetSystemMetrics(int index);

        [DllImport("kernel32")]
        private static extern uint GetCurrentThreadId();

        [DllImport("user32")]
        private static extern IntPtr GetThreadDesktop(uint threadId);

        [DllImport("user32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetUserObjectInformation(IntPtr handle, int index, StringBuilder info, int length, out int needed);

        /// <summary>
        /// WPF formats dates and numbers with the user's culture instead of en-US.
        /// </summary>
        public static void SetLanguage(ILogger logger)
        {
            string language = CultureInfo.CurrentCulture.IetfLanguageTag;
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(language)));
            logger.LogInfo("UI language set to " + language);
        }

        /// <summary>
        /// True in a remote (Terminal Services) session, where software rendering is used.
        /// </summary>
        public static bool BypassHardwareRenderingEnabled()
        {
            return GetSystemMetrics(SM_REMOTESESSION) != 0;
        }

        /// <summary>
        /// True for a debug build of the assembly.
        /// </summary>
        public static bool CanDisplayDevelopmentMessage(Assembly assembly)
        {
            DebuggableAttribute debuggable = assembly.GetCustomAttribute<DebuggableAttribute>();
            return debuggable != null && debuggable.IsJITOptimizerDisabled;
        }

        /// <summary>
        /// True when this thread's desktop is the Winlogon desktop.
        /// </summary>
        public static bool IsWinLogonDesktop()
        {
            StringBuilder name = new StringBuilder(256);
            int needed;
            IntPtr desktop = GetThreadDesktop(GetCurrentThreadId());
            return desktop != IntPtr.Zero
                && GetUserObjectInformation(desktop, UOI_NAME, name, name.Capacity * 2, out needed)
                && string.Equals(name.ToString(), "Winlogon", StringComparison.OrdinalIgnoreCase);
        }
    }
}
