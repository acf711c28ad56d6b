/*
 * Holds the download bases for version files, asset indexes and asset objects, each of which an
 * app setting can override, and builds file URLs from them. Every base must end with a slash
 * because names are appended directly.
 */
using System.Configuration;

namespace RenroLor.minecraft
{
    class MojangConstants
    {

        public static string baseURL = ConfigurationManager.AppSettings["baseURL"] ?? "https://s3.amazonaws.com/Minecraft.Download/";
        public static string assetsIndexes = ConfigurationManager.AppSettings["assetsIndexes"] ?? "https://s3.amazonaws.com/Minecraft.Download/indexes/";
        public static string versions = ConfigurationManager.AppSettings["versions"] ?? "https://s3.amazonaws.com/Minecraft.Download/versions/";
        public static string assets = ConfigurationManager.AppSettings["assets"] ?? "http://resources.download.minecraft.net/";
        public static string versionList = ConfigurationManager.AppSettings["versionList"] ?? "https://s3.amazonaws.com/Minecraft.Download/versions/versions.json";

        public static string getVersionJson(string version) { return versions + version + "/" + version + ".json"; }
        public static string getVersionDownload(string version) { return versions + version + "/" + version + ".jar"; }

        public static string getAssetsIndex(string assetsKey) { return assetsIndexes + assetsKey + ".json"; }
        /// <summary>
        /// Assets sit under a folder named by the first two characters of the hash, so "abcd" maps
        /// to assets + "ab/abcd"; a hash shorter than two characters throws.
        /// </summary>
        public static string getResourceUrl(string hash) { return assets + hash.Substring(0, 2) + "/" + hash; }

        public static string Architecture { get; set; } = System.Environment.Is64BitOperatingSystem ? "64" : "32";
    }
}
