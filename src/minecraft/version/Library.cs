/*
 * Describes one library entry and works out where its jar lives and whether it applies here. Name
 * is a colon descriptor whose first part is a dotted group. The path methods turn it into
 * group/name/version plus a file name, and GetDownloadUrl joins such a path to a base address.
 * ShouldInstall checks the rule list against a fixed windows OS name.
 */
using System;
using System.Collections.Generic;
using System.Configuration;

namespace RenroLor.minecraft.version
{
    public class Library
    {
        public string altURL { get { return "http://search.maven.org/remotecontent?filepath="; } }
        public string Name { get; set; }
        public Native Natives { get; set; }
        public ExtractRules Extract { get; set; }
        public string Url { get; set; }
        public bool Serverreq { get; set; }
        public bool Clientreq { get; set; }
        public List<string> CheckSums { get; set; }
        public List<LibraryRule> Rules { get; set; }

        public string GetArtifactPath()
        {
            return GetArtifactPath(null);
        }
        public string GetArtifactPath(string classifier)
        {
            if (Name == null)
                throw new Exception("Cannot get artifact path of empty/blank artifact");
            return String.Format("{0}/{1}", GetArtifactBaseDir(), GetArtifactFilename(classifier));
        }

        public string GetArtifactBaseDir()
        {
            if (Name == null)
                throw new Exception("Cannot get artifact dir of empty/blank artifact");
            // Splitting into at most three parts keeps any further colons inside the version, so
            // "a.b:c:1.0" gives a/b/c/1.0. A name with fewer than two colons throws when indexed.
            string[] parts = Name.Split(new char[] { ':' }, 3);
            return String.Format("{0}/{1}/{2}", parts[0].Replace(".", "/"), parts[1], parts[2]);
        }

        public string GetArtifactFilename(string classifier)
        {
            if (Name == null)
                throw new Exception("Cannot get artifact filename of empty/blank artifact");
            string[] parts = Name.Split(new char[] { ':' }, 3);
            string result;
            if (classifier != null)
            {
                // With classifier "natives" and name "a.b:c:1.0" the file is c-1.0-natives.jar;
                // without a classifier it is c-1.0.jar.
                result = String.Format("{0}-{1}{2}.jar", parts[1], parts[2], "-" + classifier);
            }
            else
            {
                result = String.Format("{0}-{1}{2}.jar", parts[1], parts[2], "");
            }
            return result;
        }
        public String GetDownloadUrl(String path, ForgeVersion version)
        {
            String baseURL = ConfigurationManager.AppSettings["LibrariesURL"] ?? "https://libraries.minecraft.net/";
            // The mirror replaces the default base only when a mirror is chosen and this library
            // has its own Url; the Url value itself is not used.
            if (version.Mirror != null && this.Url != null)
                baseURL = version.Mirror.URL;
            return baseURL + path;
        }

        /// <summary>
        /// A null rule list means always install. Otherwise the result starts as not allowed and
        /// rules apply in order, so the last matching rule wins. An allow with no OS, or an allow
        /// for windows, permits the library, and a disallow with no OS, or for windows, blocks it.
        /// </summary>
        public Boolean ShouldInstall()
        {
            if (Rules == null)
                return true;
            bool allow = false;
            foreach (LibraryRule rule in this.Rules)
            {
                if (rule.Action == "allow")
                {
                    if (rule.OS == null)
                        allow = true;
                    else if (rule.OS.Name == "windows")
                        allow = true;
                }
                // A disallow for some other OS, or any other action, leaves the result as it was.
                if (rule.Action == "disallow" && (rule.OS == null || rule.OS.Name == "windows"))
                {
                    allow = false;
                }
            }
            return allow;

        }
    }
}
