/*
 * Describes a game version as parsed from its JSON: id, release data, launch arguments, main class
 * and libraries. GetVersion fetches the description from the versions address and keeps a local
 * copy. CombineWith merges the library lists of two descriptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Newtonsoft.Json;

namespace RenroLor.minecraft.version
{
    public class VersionInfo
    {
        public string ID { get; set; }
        public DateTime releaseTime { get; set; }

        public enum EnumReleaseType
        {
            Snapshot,
            Release,
            Beta,
            Alpha
        }

        public EnumReleaseType ReleaseType { get; set; }
        public string MinecraftArguments { get; set; }
        public string Assets { get; set; }

        public string JavaArguments { get; set; }
        public List<Library> Libraries { get; set; }
        public int MinimumLauncherVersion { get; set; }
        public string MainClass { get; set; }

        /// <summary>
        /// Downloads the description, parses it and caches it at saveLocation. Only a WebException
        /// falls back to the cached copy. If no cached copy exists, that exception propagates, and
        /// parse or file errors always propagate.
        /// </summary>
        public static VersionInfo GetVersion(string version, string saveLocation)
        {
            VersionInfo result = null;
            try
            {
                using (WebClient client = new WebClient()) {
                    client.Proxy = null;
                    client.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
                    string url = MojangConstants.getVersionJson(version);
                    using (Stream response = client.OpenRead(url)) {
                        using (var sr = new StreamReader(response))
                        {
                            string jsonOutput = sr.ReadToEnd();
                            // The folders are created first so the first save into a new location
                            // works. Only a reply that parses replaces the cached copy.
                            result = JsonConvert.DeserializeObject<VersionInfo>(jsonOutput);
                            if (result != null)
                            {
                                FileChecker.CreateDirectories(saveLocation);
                                File.WriteAllText(saveLocation, jsonOutput);
                            }
                        }
                    }

                    // A body that parses to null, such as an empty one, ends here with a plain
                    // exception instead of falling back, and the saved file is left as it was.
                    if (result == null)
                    {
                        throw new Exception("Unable to access URL [" + url + "]");
                    }
                }
            }
            catch (WebException)
            {
                if (File.Exists(saveLocation))
                {
                    result = JsonConvert.DeserializeObject<VersionInfo>(File.ReadAllText(saveLocation));
                }
                else
                {
                    throw;
                }
            }
            return result;
        }

        internal VersionInfo CombineWith(VersionInfo versionInfo)
        {
            // The result holds only libraries; every other field, including ID and MainClass,
            // stays at its default.
            VersionInfo result = new VersionInfo();
            result.Libraries = new List<Library>();
            // All of this description's libraries come first, in order, duplicates included.
            foreach (Library library in this.Libraries)
            {
                result.Libraries.Add(library);
            }
            foreach (Library library in versionInfo.Libraries)
            {
                bool exists =false;
                foreach(Library resultLibrary in result.Libraries)
                {
                    // Names are compared exactly, so an entry from the second list is added only
                    // when no library of that name is present. For example, this [x:y:1] with
                    // other [x:y:1, p:q:2] gives [x:y:1 from this, p:q:2], while "a:b:1" and
                    // "a:b:2" would both stay. A null Libraries list on either side throws.
                    if (resultLibrary.Name == library.Name)
                    {
                        exists = true;
                        break;
                    }
                }
                if (!exists)
                {
                    result.Libraries.Add(library);
                }
            }
            return result;
        }
    }
}
