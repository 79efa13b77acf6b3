using System.Reflection;
using System.Resources;

namespace ELVIRIA.Windows.Client.Infrastructure.Utilities
{
    public static class ResUtils
    {
        /// <summary>
        /// The string of that id from the assembly's resources of that base name.
        /// </summary>
        public static string GetResString(string baseName, Assembly assembly, string id)
        {
            return new ResourceManager(baseName, assembly).GetString(id);
        }
    }
}
