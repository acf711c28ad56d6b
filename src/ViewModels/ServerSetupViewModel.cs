/*
 * Imports a server pack zip archive and applies it to a game profile. ExtractSetup reads
 * setup.json from the archive. It extracts bundled mods into the library cache's mods folder and a
 * bundled Forge installer into the temp directory. It then stores the archive path and the parsed
 * setup, and the Data setter fills the bound properties. InstallServers, InstallResourcePacks and
 * ExtractExtras all read that stored Data or FileLocation, so they need a successful ExtractSetup
 * first. IsWithinDirectory keeps archive-named paths inside their target folder.
 */
using System.Windows;
using Microsoft.Win32;
using Newtonsoft.Json;
using RenroLor.Logics.Managers;
using RenroLor.Models.Profiles;
using RenroLor.Models.ServerSetup;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Policy;
using System.Text;
using fNbt;

namespace RenroLor.ViewModels
{
    public class ServerSetupViewModel : ViewModelBase
    {
        /// <summary>
        /// Setting Data copies name, versions and URL into the notifying properties and replaces
        /// Mods with a new collection rather than editing the old one. Requirements is read without
        /// a null check, so it must be present.
        /// </summary>
        public ServerSetupData Data
        {
            get { return data; }
            set
            {
                data = value;
                Name = data.Name;
                VelroraVersion = data.Requirements.Velrora;
                ForgeVersion = data.Requirements.Forge;
                SupportUrl = data.URL;
                // A missing mod list gives an empty collection, so RefreshReadyToInstall never
                // enumerates null.
                if (data.Requirements.Mods == null)
                {
                    Mods = new ObservableCollection<ModRequirementViewModel>();
                    return;
                }
                Mods = new ObservableCollection<ModRequirementViewModel>(data.Requirements.Mods.Select(m => new ModRequirementViewModel(m)));
            }
        }
        public string Name { get { return name; } set { if (name != value) { name = value; OnPropertyChanged("Name"); } } }

        public string VelroraVersion { get { return velroraVersion; } set { if (velroraVersion != value) { velroraVersion = value; OnPropertyChanged("VelroraVersion"); } } }

        public string ForgeVersion { get { return forgeVersion; } set { if (forgeVersion != value) { forgeVersion = value; OnPropertyChanged("ForgeVersion"); } } }

        public string SupportUrl { get { return supportUrl; } set { if (supportUrl != value) { supportUrl = value; OnPropertyChanged("SupportUrl"); } } }

        public ObservableCollection<ModRequirementViewModel> Mods { get { return mods; } set { if (mods != value) { mods = value; OnPropertyChanged("Mods"); } } }
        
        public bool ReadyToInstall { get { return readyToInstall; } set { if (readyToInstall != value) { readyToInstall = value; OnPropertyChanged("ReadyToInstall"); } } }

        /// <summary>
        /// Stays null until ExtractSetup succeeds.
        /// </summary>
        public string FileLocation {get; private set; }




        private ServerSetupData data;
        private string name;
        private string velroraVersion;
        private string forgeVersion;
        private string supportUrl;
        private ObservableCollection<ModRequirementViewModel> mods;
        private bool readyToInstall;

        /// <summary>
        /// Returns false after an error dialog when setup.json is missing, blank or does not
        /// deserialize, or when a bundled Forge installer is missing or its path leaves the temp
        /// directory. Exceptions from opening the zip or from extraction are not caught here. Mods
        /// extracted before a Forge failure stay on disk.
        /// </summary>
        public bool ExtractSetup(string filePath)
        {
            using (var archive = ZipFile.OpenRead(filePath))
            {
                ZipArchiveEntry setupEntry = archive.GetEntry("setup.json");
                if (setupEntry == null)
                {
                    MessageBox.Show("Cannot find setup.json in the Pixpack!", "Invalid Pixpack", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                string jsonString = null;
                using (var reader = new StreamReader(setupEntry.Open(), Encoding.UTF8))
                {
                    jsonString = reader.ReadToEnd();
                }
                if (String.IsNullOrWhiteSpace(jsonString))
                {
                    MessageBox.Show("setup.json cannot be empty!", "Invalid Pixpack", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                // A JsonException is swallowed so that a parse failure and a JSON literal null
                // both reach the same null check and dialog.
                ServerSetupData setup = null;
                try
                {
                    setup = JsonConvert.DeserializeObject<ServerSetupData>(jsonString);
                }
                catch (JsonException)
                {
                }
                if (setup == null)
                {
                    MessageBox.Show("setup.json is invalid!", "Invalid Pixpack", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                if (setup.Requirements.Mods != null)
                {
                    foreach (var mod in setup.Requirements.Mods)
                    {
                        // Only bundled mods are looked up in the archive. A missing entry, or one
                        // whose name resolves outside the mods cache folder (for example
                        // ../x.jar), is skipped silently, whereas the Forge case aborts the
                        // import.
                        if (mod.Bundled)
                        {
                            ZipArchiveEntry modEntry = archive.GetEntry(mod.FileName);
                            if (modEntry != null && IsWithinDirectory(MCPaths.getLibraryCache() + "\\mods\\", MCPaths.getLibraryCache() + "\\mods\\" + modEntry.FullName))
                            {
                                FileChecker.CreateDirectories(MCPaths.getLibraryCache() + "\\mods\\");
                                // The old file is deleted first because ExtractToFile without the
                                // overwrite flag throws when the destination exists.
                                if (File.Exists(MCPaths.getLibraryCache() + "\\mods\\" + modEntry.FullName))
                                {
                                    File.Delete(MCPaths.getLibraryCache() + "\\mods\\" + modEntry.FullName);
                                }
                                modEntry.ExtractToFile(MCPaths.getLibraryCache() + "\\mods\\" + modEntry.FullName);
                            }
                        }
                    }
                }
                if (setup.Requirements.ForgeBundled)
                {
                    ZipArchiveEntry forgeEntry = archive.GetEntry(setup.Requirements.ForgeFile);
                    if (forgeEntry != null)
                    {
                        var forgePath = MCPaths.getTempDirectory() + "\\" + setup.Requirements.ForgeFile;
                        if (!IsWithinDirectory(MCPaths.getTempDirectory() + "\\", forgePath))
                        {
                            MessageBox.Show("Bundled Forge installer path is invalid!", "Invalid Pixpack", MessageBoxButton.OK, MessageBoxImage.Error);
                            return false;
                        }
                        FileChecker.CreateDirectories(forgePath);
                        forgeEntry.ExtractToFile(forgePath, true);
                        // Only a file that FileChecker accepts as a Forge installer is registered.
                        // Any other file stays extracted, and the import still succeeds.
                        if (FileChecker.IsForgeInstallerJar(forgePath))
                        {
                            ForgeInstallManager.Current.AddForgeInstall(forgePath);
                        }
                    }
                    else
                    {
                        MessageBox.Show("Bundled Forge installer cannot be found!", "Invalid Pixpack", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                }
                // Assigned only after every check passes, so a failed import leaves the previous
                // Data unchanged, and FileLocation with it, the archive ExtractExtras reopens.
                FileLocation = filePath;
                Data = setup;
            }

            return true;
        }
        

        /// <summary>
        /// Merges the setup's servers into the profile's servers.dat and always saves it
        /// uncompressed. A stored entry matching by name or by address gets both values from the
        /// setup. Every matching entry is updated, so one setup server can overwrite two stored
        /// entries, one with its name and one with its IP. Setup servers with no match are
        /// appended.
        /// </summary>
        public void InstallServers(ProfileData p)
        {
            if (data.Servers != null && data.Servers.Count > 0)
            {

                NbtFile file = new NbtFile();
                FileChecker.CreateDirectories(p.Location + "\\");
                if (File.Exists(p.Location + "\\servers.dat"))
                {
                    file.LoadFromFile(p.Location + "\\servers.dat");
                }
                var root = file.RootTag;
                var serversTag = (NbtList) root["servers"];
                // Adds the list when the file lacks one, so the merge always has a list to append
                // to.
                if (serversTag == null)
                {
                    root.Add(new NbtList("servers"));
                    serversTag = (NbtList) root["servers"];
                }
                foreach (var server in data.Servers)
                {
                    bool foundServer = false;
                    foreach (var servTag in serversTag)
                    {
                        var serverTag = servTag as NbtCompound;
                        if (serverTag["name"].StringValue == server.Name || serverTag["ip"].StringValue == server.IP)
                        {
                            foundServer = true;
                            serverTag["name"] = new NbtString("name", server.Name);
                            serverTag["ip"] = new NbtString("ip", server.IP);
                        }
                    }
                    if (!foundServer)
                    {
                        NbtCompound c = new NbtCompound();
                        c.Add(new NbtString("name", server.Name));
                        c.Add(new NbtString("ip", server.IP));
                        serversTag.Add(c);
                    }
                }
                file.SaveToFile(p.Location + "\\servers.dat", NbtCompression.None);
            }
        }

        /// <summary>
        /// Lists, in setup order, only packs whose file already exists in the profile's
        /// resourcepacks folder. Packs that ExtractExtras copies count only if it ran first. Packs
        /// A and B with only A present give resourcePacks:["A"]; with none present the line is
        /// resourcePacks:[].
        /// </summary>
        public void InstallResourcePacks(ProfileData p)
        {
            if (data.ResourcePacks == null)
            {
                return;
            }
            string rpString = "resourcePacks:[";
            rpString += String.Join(",", data.ResourcePacks.Where(r => File.Exists(p.Location + "\\resourcepacks\\" + r.Name)).Select(r => "\"" + r.Name + "\""));
            rpString += "]";
            string optionsPath = p.Location + "\\options.txt";
            if (File.Exists(optionsPath))
            {
                var currFile = File.ReadAllLines(optionsPath);
                bool found = false;
                for (var i = 0; i < currFile.Length; i++)
                {
                    // Every line starting with resourcePacks is replaced. An existing file with no
                    // such line gets the list added at its end.
                    if (currFile[i].StartsWith("resourcePacks"))
                    {
                        currFile[i] = rpString;
                        found = true;
                    }
                }
                // The whole file is rewritten, and the other lines keep their order.
                File.WriteAllLines(optionsPath, found ? currFile : currFile.Concat(new[] { rpString }));
            }
            else
            {
                File.WriteAllLines(optionsPath, new[] { rpString });
            }
        }

        /// <summary>
        /// True only when a Velrora install and a Forge install exist for the required versions and
        /// every non-bundled mod reports Installed. Bundled mods are not checked. It stops at the
        /// first unmet requirement and needs Data to have been set, since Mods is enumerated.
        /// </summary>
        public void RefreshReadyToInstall()
        {
            if (VelroraInstallManager.Current.GetWithServer(VelroraVersion) == null)
            {
                ReadyToInstall = false;
                return;
            }
            if (ForgeInstallManager.Current.GetWithServer(ForgeVersion) == null)
            {
                ReadyToInstall = false;
                return;
            }
            foreach (var mod in Mods)
            {
                if (!mod.Bundled && !mod.Installed)
                {
                    ReadyToInstall = false;
                    return;
                }
            }
            ReadyToInstall = true;
        }

        /// <summary>
        /// Copies fixed top-level archive folders into the matching profile folders, with "root"
        /// contents landing in the profile folder itself. Because root runs last, root/config/a.cfg
        /// overwrites config/a.cfg. style.xaml and banner.png are deleted first, so a pack without
        /// them removes earlier copies.
        /// </summary>
        public void ExtractExtras(ProfileData p)
        {
            using (var archive = ZipFile.OpenRead(FileLocation))
            {
                extractDirectory(archive, "config", p.Location + "\\config\\");
                extractDirectory(archive, "saves", p.Location + "\\saves\\");
                extractDirectory(archive, "customdatabase", p.Location + "\\customdatabase\\");
                extractDirectory(archive, "shaderpacks", p.Location + "\\shaderpacks\\");
                extractDirectory(archive, "resourcepacks", p.Location + "\\resourcepacks\\");
                extractDirectory(archive, "scripts", p.Location + "\\scripts\\");
                extractDirectory(archive, "root", p.Location + "\\");

                if (File.Exists(p.Location + "\\style.xaml"))
                {
                    File.Delete(p.Location + "\\style.xaml");
                }
                var styleEntry = archive.GetEntry("style.xaml");
                if (styleEntry != null)
                {
                    styleEntry.ExtractToFile(p.Location + "\\style.xaml");
                }

                if (File.Exists(p.Location + "\\banner.png"))
                {
                    File.Delete(p.Location + "\\banner.png");
                }
                var bannerEntry = archive.GetEntry("banner.png");
                if (bannerEntry != null)
                {
                    bannerEntry.ExtractToFile(p.Location + "\\banner.png");
                }
            }
        }

        /// <summary>
        /// Copies entries whose directory is the given folder or lies inside it, so "configs" is not
        /// "config". Directory entries have an empty Name and are skipped. With "config", the entry
        /// config/mod/a.cfg loses its first 7 characters and becomes mod\a.cfg under extractPath.
        /// </summary>
        private void extractDirectory(ZipArchive archive, string directory, string extractPath)
        {
            FileChecker.CreateDirectories(extractPath);
            foreach (var file in archive.Entries.Where(currEntry => (Path.GetDirectoryName(currEntry.FullName) + Path.DirectorySeparatorChar).StartsWith(directory + Path.DirectorySeparatorChar)).Where(currEntry => !String.IsNullOrEmpty(currEntry.Name)))
            {
                var entryFilePath = Path.Combine(extractPath, file.FullName.Remove(0, directory.Length + 1).Replace("/", "\\"));
                // An entry such as config/../../x keeps the prefix test but resolves above
                // extractPath, so it is skipped without notice.
                if (!IsWithinDirectory(extractPath, entryFilePath))
                {
                    continue;
                }
                if (File.Exists(Path.Combine(extractPath, entryFilePath)))
                {
                    File.Delete(Path.Combine(extractPath, entryFilePath));
                }
                var destPath = Path.Combine(extractPath, entryFilePath);
                FileChecker.CreateDirectories(destPath);
                if (File.Exists(destPath))
                {
                    File.Delete(destPath);
                }
                file.ExtractToFile(destPath);
            }
        }

        /// <summary>
        /// GetFullPath resolves relative and .. segments. A separator is appended to the base so
        /// that C:\mods does not accept C:\modsX\a.jar. Case is ignored, as in Windows paths.
        /// </summary>
        private static bool IsWithinDirectory(string baseDirectory, string path)
        {
            var basePath = Path.GetFullPath(baseDirectory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
