using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using RenroLor.Models.Profiles;
using RenroLor.Models.Velrora;

namespace RenroLor.Logics.Managers
{
    /// <summary>
    /// The Velrora server's lists. Its index.json names, for each type ("versions", "forge",
    /// "sidemods"), the file that lists them, relative to the server's address.
    /// </summary>
    public static class VelroraServer
    {
        /// <summary>
        /// The app setting VelroraServer overrides this address. It must end in a slash, as file
        /// paths are appended to it directly.
        /// </summary>
        private static readonly string server = ConfigurationManager.AppSettings["VelroraServer"] ?? "http://api.launcher.example/velrora/";

        private static List<ModData> sideMods = new List<ModData>();

        /// <summary>
        /// True once the index was read.
        /// </summary>
        public static bool IsOnline { get; private set; }

        public static List<VelroraVersion> VersionList { get; private set; } = new List<VelroraVersion>();

        public static List<ServerForgeVersion> ForgeList { get; private set; } = new List<ServerForgeVersion>();

        public static void Load()
        {
            try
            {
                using (var client = new WebClient())
                {
                    // With no proxy, the downloads skip the system proxy settings.
                    client.Proxy = null;
                    var index = JsonConvert.DeserializeObject<List<MasterIndexEntry>>(client.DownloadString(server + "index.json"));
                    foreach (var entry in index)
                    {
                        // Unknown types are skipped, and a type listed twice keeps its later list.
                        switch (entry.Type)
                        {
                            case "versions":
                                VersionList = JsonConvert.DeserializeObject<List<VelroraVersion>>(client.DownloadString(server + entry.URL));
                                break;
                            case "forge":
                                ForgeList = JsonConvert.DeserializeObject<List<ServerForgeVersion>>(client.DownloadString(server + entry.URL));
                                break;
                            case "sidemods":
                                sideMods = JsonConvert.DeserializeObject<List<ModData>>(client.DownloadString(server + entry.URL));
                                break;
                        }
                    }
                }
                IsOnline = true;
            }
            catch (Exception e) when (e is WebException || e is JsonException)
            {
                // Lists downloaded before the failure stay replaced. Later ones keep their earlier
                // contents.
                IsOnline = false;
            }
        }

        /// <summary>
        /// The side mods whose Min_version..Max_version holds the version.
        /// </summary>
        public static ObservableCollection<ModData> GetSideModsForVersion(string version)
        {
            // No version gives an empty list.
            if (version == null)
                return new ObservableCollection<ModData>();
            var v = VersionBreakdown.GetVersion(version);
            // Both ends are inclusive: a version equal to Min_version or Max_version is kept.
            return new ObservableCollection<ModData>(sideMods.Where(m =>
                v.CompareTo(VersionBreakdown.GetVersion(m.Min_version)) >= 0 && v.CompareTo(VersionBreakdown.GetVersion(m.Max_version)) <= 0));
        }

        /// <summary>
        /// For example ("a.jar", "core") gives the server's address + "core/a.jar".
        /// </summary>
        public static string GetDownloadPath(string file, string type)
        {
            return server + type + "/" + file;
        }
    }
}
