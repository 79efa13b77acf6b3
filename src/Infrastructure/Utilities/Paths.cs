using System;
using System.IO;

namespace ELVIRIA.Windows.Client.Infrastructure.Utilities
{
    /// <summary>
    /// The program's folders, each ending with a separator so that file names can be appended.
    /// </summary>
    public static class Paths
    {
        /// <summary>
        /// The folder of NetHelp.exe.
        /// </summary>
        public static string ApplicationPath
        {
            get { return WithSeparator(AppDomain.CurrentDomain.BaseDirectory); }
        }

        /// <summary>
        /// The user's NetHelp data folder, created when missing.
        /// </summary>
        public static string DataPath
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NetHelp", "NetHelp");
                Directory.CreateDirectory(path);
                return WithSeparator(path);
            }
        }

        private static string WithSeparator(string path)
        {
            return path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
        }
    }
}
