using System.Collections.Generic;
using System.IO;
using System.Linq;
using RenroLor.Models.VelroraInstalls;

namespace RenroLor.Logics.Managers
{
    /// <summary>
    /// The Velrora jars installed on this machine.
    /// </summary>
    public class VelroraInstallManager
    {
        private const string DataFileName = "velrorainstalls.json";

        private static VelroraInstallManager current;

        private VelroraInstallsData data;

        public static VelroraInstallManager Current
        {
            get
            {
                if (current == null)
                    current = new VelroraInstallManager();
                return current;
            }
        }

        private VelroraInstallManager()
        {
            data = DataFile.Load<VelroraInstallsData, Legacy.VelroraInstallManager>(DataFileName, "velrorainstalls.dat", legacy => new VelroraInstallsData()
            {
                VelroraInstalls = legacy.Installs.Select(i => new VelroraInstallData()
                {
                    Version = i.Version,
                    Location = i.Location,
                    BaseForgeVersion = i.BaseForgeVersion,
                    MinecraftVersion = i.MinecraftVersion
                }).ToList()
            });
        }

        public List<VelroraInstallData> GetVelroraInstalls()
        {
            return new List<VelroraInstallData>(data.VelroraInstalls);
        }

        /// <summary>
        /// The local install of the version, else the server's entry for it, else null.
        /// </summary>
        public VelroraInstallData GetWithServer(string version)
        {
            var install = data.VelroraInstalls.FirstOrDefault(i => i.Version == version);
            if (install != null)
                return install;
            var online = VelroraServer.VersionList.FirstOrDefault(v => v.Velrora == version);
            return online == null ? null : new VelroraOnlineVersionData(online);
        }

        /// <summary>
        /// Registers a jar downloaded from the server, with the data of the server's entry for
        /// its file name. A local install of that version is replaced only when overwrite is set.
        /// </summary>
        public void Add(string jar, bool overwrite)
        {
            var version = VelroraServer.VersionList.FirstOrDefault(v => v.Filename == Path.GetFileName(jar));
            if (version == null)
                return;
            var existing = data.VelroraInstalls.FirstOrDefault(i => i.Version == version.Velrora);
            if (existing != null)
            {
                if (!overwrite)
                    return;
                data.VelroraInstalls.Remove(existing);
            }
            data.VelroraInstalls.Add(new VelroraInstallData()
            {
                Version = version.Velrora,
                Location = jar,
                BaseForgeVersion = "Forge " + version.Forge,
                MinecraftVersion = version.Minecraft
            });
            DataFile.Save(DataFileName, data);
        }
    }
}
