using System;
using System.IO;
using System.Security;
using Microsoft.Win32;

namespace ELVIRIA.Windows.Client.Infrastructure.Utilities
{
    /// <summary>
    /// Reads and writes values under the program's key, Software\ELVIRIA\NetHelp\&lt;subkey&gt;.
    /// </summary>
    public static class RegUtils
    {
        private const string ProgramKey = @"Software\ELVIRIA\NetHelp\";

        /// <summary>
        /// The string value, or null when the key or value is missing.
        /// </summary>
        public static string GetString(RegistryKey hive, string subKey, string name)
        {
            using (RegistryKey key = hive.OpenSubKey(ProgramKey + subKey))
            {
                return key == null ? null : key.GetValue(name) as string;
            }
        }

        /// <summary>
        /// The string value under HKEY_LOCAL_MACHINE, the machine-wide setting.
        /// </summary>
        public static string GetString(string subKey, string name)
        {
            return GetString(Registry.LocalMachine, subKey, name);
        }

        /// <summary>
        /// Creates the key and writes the value; without access, or without a value, nothing
        /// changes.
        /// </summary>
        public static void SetValue(RegistryKey hive, string subKey, string name, object value)
        {
            if (value == null)
            {
                return;
            }
            try
            {
                using (RegistryKey key = hive.CreateSubKey(ProgramKey + subKey))
                {
                    key.SetValue(name, value);
                }
            }
            catch (Exception e) when (e is UnauthorizedAccessException || e is SecurityException || e is IOException)
            {
            }
        }
    }
}
