using System;
using System.Configuration;
using System.IO;

namespace RenroLor
{
    /// <summary>
    /// The launcher's folders. The data folder is under ApplicationData unless the DataDirectory
    /// setting names another; each folder is created when missing.
    /// </summary>
    public static class MCPaths
    {
        private static readonly string baseDirectory = ConfigurationManager.AppSettings["DataDirectory"]
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".renrolor");

        public static string getBaseDirectory()
        {
            return Directory.CreateDirectory(baseDirectory).FullName;
        }

        public static string getLibraryCache()
        {
            return Directory.CreateDirectory(Path.Combine(getBaseDirectory(), "libraries")).FullName;
        }

        public static string getTempDirectory()
        {
            return Directory.CreateDirectory(Path.Combine(getBaseDirectory(), "temp")).FullName;
        }
    }
}
