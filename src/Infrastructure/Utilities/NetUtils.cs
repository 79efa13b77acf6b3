using Microsoft.Win32;

namespace ELVIRIA.Windows.Client.Infrastructure.Utilities
{
    public static class NetUtils
    {
        /// <summary>
        /// True when the user's Internet Settings enable a proxy or name a configuration script.
        /// </summary>
        public static bool connectingThroughProxy()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings"))
            {
                if (key == null)
                {
                    return false;
                }
                object proxyEnable = key.GetValue("ProxyEnable");
                string autoConfigUrl = key.GetValue("AutoConfigURL") as string;
                return (proxyEnable is int && (int)proxyEnable == 1) || !string.IsNullOrEmpty(autoConfigUrl);
            }
        }
    }
}
