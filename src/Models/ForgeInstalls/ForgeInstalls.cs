/*
 * Describes Forge installs, local or offered by the server, and decides whether one satisfies a
 * required base Forge version. ForgeOnlineVersionData wraps a server entry: it prefixes the
 * entry's Forge number with "Forge " and uses its file name as the installer location.
 * IsCompatibleWith strips that prefix again before comparing.
 */
using System.Collections.Generic;
using RenroLor.Models.Velrora;

namespace RenroLor.Models.ForgeInstalls
{
    public class ForgeOnlineVersionData : ForgeInstallData
    {
        public ServerForgeVersion version;

        public ForgeOnlineVersionData(ServerForgeVersion version)
        {
            this.version = version;
            Version = "Forge " + version.Forge;
            InstallerLocation = version.Filename;
        }
        public override bool IsOnline { get { return true; } }
    }

    public class ForgeInstallData
    {
        public string Version { get; set; }
        public string JsonLocation { get; set; }
        public string InstallerLocation { get; set; }
        public string DisplayVersion { get {
                if (Version != null)
                {
                    // Keeps the part before the first dash, so "1.12.2-14.23.5.2847" gives
                    // "1.12.2". A version without a dash is returned whole.
                    return Version.Split('-')[0];
                }
                return null;
            } }

        public bool IsCompatibleWith(string baseVersion)
        {
            // After the "Forge " prefix and any dash suffix are removed, both strings need at
            // least four dot-separated parts, and the parts compared as numbers must be numeric.
            // Otherwise an index or an int.Parse call throws.
            baseVersion = baseVersion.Replace("Forge ", "");
            string[] baseVersionParts = baseVersion.Split('.');
            string[] forgeInstallVersionParts = Version.Replace("Forge ", "").Split('-')[0].Split('.');
            if (baseVersionParts[0] != forgeInstallVersionParts[0])
            {
                return false;
            }
            if (baseVersionParts[1] != forgeInstallVersionParts[1])
            {
                return false;
            }
            if (!App.Settings.ExperimentalMode)
            {
                if (baseVersionParts[2] != forgeInstallVersionParts[2])
                {
                    return false;
                }
                if (int.Parse(baseVersionParts[3]) <= int.Parse(forgeInstallVersionParts[3]))
                {
                    return true;
                }
            }
            else
            {
                if (int.Parse(baseVersionParts[2]) < int.Parse(forgeInstallVersionParts[2]))
                {
                    return true;
                }
                if (int.Parse(baseVersionParts[2]) == int.Parse(forgeInstallVersionParts[2])
                    && int.Parse(baseVersionParts[3]) <= int.Parse(forgeInstallVersionParts[3]))
                {
                    return true;
                }
            }
            return false;
        }

        public virtual bool IsOnline { get { return false; } }
    }

    public class ForgeInstallsData
    {
        public List<ForgeInstallData> ForgeInstalls { get; set; }

        public ForgeInstallsData()
        {
            ForgeInstalls = new List<ForgeInstallData>();
        }
    }
}
