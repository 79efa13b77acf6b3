using System;
using System.IO;

namespace ELVIRIA.Windows.Client.Infrastructure.Utilities
{
    /// <summary>
    /// Reads values from INI files.
    /// </summary>
    public static class IniUtils
    {
        /// <summary>
        /// Testing.ini in the program's folder, which overrides settings for testing.
        /// </summary>
        public static string TestingIniPath
        {
            get { return Paths.ApplicationPath + "Testing.ini"; }
        }

        /// <summary>
        /// The value of the key in that [section]; empty when the file, section or key is missing.
        /// </summary>
        public static string GetStringValue(string path, string section, string key)
        {
            if (!File.Exists(path))
            {
                return string.Empty;
            }

            bool inSection = false;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && !line.StartsWith(";"))
                {
                    int equals = line.IndexOf('=');
                    if (equals > 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return line.Substring(equals + 1).Trim();
                    }
                }
            }
            return string.Empty;
        }
    }
}
