using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;
using RenroLor.minecraft.version;
using RenroLor.Models.ForgeInstalls;

namespace RenroLor.Logics.Managers
{
    /// <summary>
    /// The Forge builds installed on this machine. Versions are compared with the "Forge " prefix
    /// ignored, as the Forge list does.
    /// </summary>
    public class ForgeInstallManager
    {
        private const string DataFileName = "forgeinstalls.json";

        private static ForgeInstallManager current;

        private ForgeInstallsData data;

        public static ForgeInstallManager Current
        {
            get
            {
                if (current == null)
                    current = new ForgeInstallManager();
                return current;
            }
        }

        private ForgeInstallManager()
        {
            data = DataFile.Load<ForgeInstallsData, Legacy.ForgeInstallManager>(DataFileName, "forgeinstalls.dat", legacy => new ForgeInstallsData()
            {
                ForgeInstalls = legacy.ForgeInstalls.Select(f => new ForgeInstallData()
                {
                    Version = f.Version,
                    JsonLocation = f.JsonLocation,
                    InstallerLocation = f.InstallerLocation
                }).ToList()
            });
        }

        public ForgeInstallData Get(string version)
        {
            return data.ForgeInstalls.FirstOrDefault(f => SameVersion(f.Version, version));
        }

        /// <summary>
        /// The local install of the version, else the server's entry for it, else null.
        /// </summary>
        public ForgeInstallData GetWithServer(string version)
        {
            var install = Get(version);
            if (install != null)
                return install;
            var online = VelroraServer.ForgeList.FirstOrDefault(f => SameVersion(f.Forge, version));
            return online == null ? null : new ForgeOnlineVersionData(online);
        }

        public List<ForgeInstallData> GetForgeInstalls(string baseForgeVersion)
        {
            return data.ForgeInstalls.Where(f => f.IsCompatibleWith(baseForgeVersion)).ToList();
        }

        /// <summary>
        /// Copies the installer's install_profile.json to the install's JsonLocation and its
        /// universal jar into the library cache, where the Forge library of the version points.
        /// The install is recorded as "Forge " and the build number, the Forge artifact's version
        /// without the Minecraft version before it, as the server names its builds.
        /// </summary>
        public ForgeInstallData AddForgeInstall(string installer)
        {
            var install = new ForgeInstallData() { InstallerLocation = installer };
            using (var zip = ZipFile.OpenRead(installer))
            {
                string json;
                using (var reader = new StreamReader(zip.GetEntry("install_profile.json").Open()))
                    json = reader.ReadToEnd();
                var forge = JsonConvert.DeserializeObject<ForgeVersion>(json).Install;
                var artifact = new Artifact(forge.Path);
                string number = artifact.getVersion();
                if (number.StartsWith(forge.Minecraft + "-"))
                    number = number.Substring(forge.Minecraft.Length + 1);

                string jar = artifact.getLocalPath(MCPaths.getLibraryCache() + "\\");
                FileChecker.CreateDirectories(jar);
                zip.GetEntry(forge.FilePath).ExtractToFile(jar, true);

                install.Version = "Forge " + number;
                install.JsonLocation = MCPaths.getBaseDirectory() + "\\forge\\" + number + ".json";
                FileChecker.CreateDirectories(install.JsonLocation);
                File.WriteAllText(install.JsonLocation, json);
            }
            data.ForgeInstalls.RemoveAll(f => SameVersion(f.Version, install.Version));
            data.ForgeInstalls.Add(install);
            DataFile.Save(DataFileName, data);
            return install;
        }

        private static bool SameVersion(string a, string b)
        {
            return a != null && b != null && a.Replace("Forge ", "") == b.Replace("Forge ", "");
        }
    }
}
