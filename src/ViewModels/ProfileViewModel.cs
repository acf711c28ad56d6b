/*
 * Holds one profile's editable settings and mirrors them to and from a ProfileData: LoadFromModel
 * fills the properties, and ToModel builds a new model and can commit it back as data.
 * LoadVelroraInstalls and LoadForgeInstalls fill the version lists from local installs plus server
 * versions. Picking a Velrora install sets VelroraVersion, rebuilds the Forge list and may clear
 * the Forge pick. Changing either version sets needReinstalling, so IsInstalled stays false until
 * InstallAsync finishes every step. Run probes Java, builds the command line and starts javaw,
 * streaming its output into javaLogs and an OutputWindow; proc_Exited then looks in that text for
 * a crash report.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using RenroLor.Logics;
using RenroLor.Logics.Managers;
using RenroLor.minecraft.version;
using RenroLor.Models;
using RenroLor.Models.ForgeInstalls;
using RenroLor.Models.VelroraInstalls;
using RenroLor.Models.Profiles;
using RenroLor.Models.Users;
using RenroLor.lang;
using RenroLor.Views;
using RenroLor.Views.Common;
using RenroLor.Views.Login;
using RenroLor.minecraft;
using RenroLor.Classes;
using System.Xml;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Threading;
using System.Threading.Tasks;

namespace RenroLor.ViewModels
{
    /// <summary>
    /// Wraps a ProfileData for editing. data is null for a profile that has never been committed,
    /// which is what IsNew reports. Location, OpenFolder, LoadStyle and HasBanner read
    /// data.Location directly, so they need a non-null data.
    /// </summary>
    public class ProfileViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing fields for the bindable properties below. Each setter raises PropertyChanged
        /// only when the value really differs, so assigning the same value does nothing.
        /// </summary>
        private string name;
        private string velroraVersion;
        private string forgeVersion;
        private ObservableCollection<ModData> mods;
        private bool isCustomWindowSize;
        private bool forcedReinstall;
        private bool keepOutputDialog;
        private int width;
        private int height;
        private string additionalArguments;

        /// <summary>
        /// Null until LoadVelroraInstalls runs. The SelectedVelroraInstall setter calls Contains on
        /// it for any non-null value, so the list must be loaded before a version is picked.
        /// </summary>
        private ObservableCollection<VelroraInstallData> velroraInstalls;
        private VelroraInstallData selectedVelroraInstall;
        /// <summary>
        /// Created by LoadForgeInstalls on its first call. Later calls clear and refill this same
        /// instance.
        /// </summary>
        private ObservableCollection<ForgeInstallData> forgeInstalls;
        private ForgeInstallData selectedForgeInstall;

        #region Properties

        // The profile data object
        private ProfileData data;
        /// <summary>
        /// A new window is made for each launch in Run. dataReceived writes lines to it, and
        /// proc_Exited may close it.
        /// </summary>
        private OutputWindow outputWindow;

        // Flag if installation was completed successully or not
        private bool needReinstalling;

        // Output and error logs
        private string errorLog;
        /// <summary>
        /// Holds the whole stdout and stderr text of the current game run. Run resets it to empty,
        /// and proc_Exited searches it for the crash marker.
        /// </summary>
        private string javaLogs;
        /// <summary>
        /// Guards javaLogs, because the output and error streams call dataReceived from different
        /// threads.
        /// </summary>
        private readonly object javaLogsLock = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// For a profile that has not been saved yet. data stays null, so IsNew is true.
        /// needReinstalling is true, so IsInstalled is false. The version lists stay null until
        /// they are loaded.
        /// </summary>
        public ProfileViewModel()
        {
            name = "New Profile";
            mods = new ObservableCollection<ModData>();
            needReinstalling = true;
        }

        /// <summary>
        /// mods is created before LoadFromModel runs, because LoadFromModel clears and refills the
        /// existing collection rather than replacing it.
        /// </summary>
        public ProfileViewModel(ProfileData profile)
        {
            data = profile;
            mods = new ObservableCollection<ModData>();

            LoadFromModel(profile);
        }

        #endregion

        #region Bindable Properties

        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// MinecraftVersion and both BaseForgeVersion properties are looked up from this value, so
        /// their notifications are raised here too. Any change marks the profile as needing
        /// reinstall.
        /// </summary>
        public string VelroraVersion
        {
            get { return velroraVersion; }
            set
            {
                if (velroraVersion != value)
                {
                    velroraVersion = value;
                    OnPropertyChanged("VelroraVersion");
                    OnPropertyChanged("MinecraftVersion");
                    OnPropertyChanged("BaseForgeVersion");
                    OnPropertyChanged("BaseForgeVersionStripped");
                    RequestRefreshInstallation();
                }
            }
        }

        /// <summary>
        /// Any change marks the profile as needing reinstall, since a different Forge build means
        /// different installed files.
        /// </summary>
        public string ForgeVersion
        {
            get { return forgeVersion; }
            set
            {
                if (forgeVersion != value)
                {
                    forgeVersion = value;
                    OnPropertyChanged("ForgeVersion");
                    RequestRefreshInstallation();
                }
            }
        }


        /// <summary>
        /// Replacing the collection raises Mods. LoadFromModel writes through the field instead and
        /// keeps the same instance.
        /// </summary>
        public ObservableCollection<ModData> Mods
        {
            get { return mods; }
            set
            {
                if (mods != value)
                {
                    mods = value;
                    OnPropertyChanged("Mods");
                }
            }
        }

        /// <summary>
        /// Run reads IsCustomWindowSize, Width, Height and AdditionalArguments from data, not from
        /// these properties. Edits only reach a launch after ToModel has committed them.
        /// </summary>
        public bool IsCustomWindowSize
        {
            get { return isCustomWindowSize; }
            set
            {
                if (isCustomWindowSize != value)
                {
                    isCustomWindowSize = value;
                    OnPropertyChanged("IsCustomWindowSize");
                }
            }
        }

        /// <summary>
        /// When true, InstallAsync copies the Velrora jar again and passes the flag on to the
        /// game-jar, library and asset installers. A successful install resets it to false.
        /// </summary>
        public bool ForcedReinstall
        {
            get { return forcedReinstall; }
            set
            {
                if (forcedReinstall != value)
                {
                    forcedReinstall = value;
                    OnPropertyChanged("ForcedReinstall");
                }
            }
        }

        /// <summary>
        /// When false, proc_Exited closes the output window, but only if the game exited with code
        /// 0.
        /// </summary>
        public bool KeepOutputDialog
        {
            get { return keepOutputDialog; }
            set
            {
                if (keepOutputDialog != value)
                {
                    keepOutputDialog = value;
                    OnPropertyChanged("KeepOutputDialog");
                }
            }
        }

        public int Width
        {
            get { return width; }
            set
            {
                if (width != value)
                {
                    width = value;
                    OnPropertyChanged("Width");
                }
            }
        }

        public int Height
        {
            get { return height; }
            set
            {
                if (height != value)
                {
                    height = value;
                    OnPropertyChanged("Height");
                }
            }
        }

        public string AdditionalArguments
        {
            get { return additionalArguments; }
            set
            {
                if (additionalArguments != value)
                {
                    additionalArguments = value;
                    OnPropertyChanged("AdditionalArguments");
                }
            }
        }

        public ObservableCollection<VelroraInstallData> VelroraInstalls
        {
            get { return velroraInstalls; }
            set
            {
                if (velroraInstalls != value)
                {
                    velroraInstalls = value;
                    OnPropertyChanged("VelroraInstalls");
                }
            }
        }

        /// <summary>
        /// Asks VelroraServer again on every read. No notification is raised for it when
        /// VelroraVersion changes.
        /// </summary>
        public ObservableCollection<ModData> AvailableSideMods
        {
            get
            {
                return VelroraServer.GetSideModsForVersion(VelroraVersion);
            }
        }

        /// <summary>
        /// Order matters here. VelroraVersion is set first so that LoadForgeInstalls sees the new
        /// version, and the backing field is written last. The value is added to the list,
        /// replacing any entry with the same version, so the combo box can show it.
        /// </summary>
        public VelroraInstallData SelectedVelroraInstall
        {
            get { return selectedVelroraInstall; }
            set
            {
                if (selectedVelroraInstall != value)
                {
                    // A value not already in the list replaces any entry with the same Version.
                    // This uses SingleOrDefault, so the list must not already hold two entries
                    // with that version.
                    if (value != null && !VelroraInstalls.Contains(value))
                    {
                        var existing = VelroraInstalls.SingleOrDefault(p => p.Version == value.Version);
                        if (existing != null)
                            VelroraInstalls.Remove(existing);
                        VelroraInstalls.Add(value);
                    }
                    
                    // Going through the VelroraVersion property raises its dependent notifications
                    // and marks the profile for reinstall before the Forge list is rebuilt.
                    VelroraVersion = value == null ? null : value.Version;

                    // LoadForgeInstalls picks the Forge entry that matches data.ForgeVersion. If
                    // the result is not in the rebuilt list, the pick is cleared. A null Velrora
                    // choice always clears the Forge pick.
                    if (VelroraVersion != null)
                    {
                        LoadForgeInstalls();
                        if (!ForgeInstalls.Contains(SelectedForgeInstall))
                            SelectedForgeInstall = null;    
                    }
                    else
                        SelectedForgeInstall = null;

                    // Raised whether or not the Forge pick changed, so bindings re-read it after
                    // the list was rebuilt.
                    OnPropertyChanged("SelectedForgeInstall");
                    selectedVelroraInstall = value;
                    OnPropertyChanged("SelectedVelroraInstall");
                }
            }
        }

        public ObservableCollection<ForgeInstallData> ForgeInstalls
        {
            get { return forgeInstalls; }
            set
            {
                if (forgeInstalls != value)
                {
                    forgeInstalls = value;
                    OnPropertyChanged("ForgeInstalls");
                }
            }
        }

        /// <summary>
        /// The setter first adds the value to ForgeInstalls if no entry shares its Version, even
        /// when it is already the current pick. Setting ForgeVersion first marks the profile for
        /// reinstall when the pick really changes.
        /// </summary>
        public ForgeInstallData SelectedForgeInstall
        {
            get { return selectedForgeInstall; }
            set
            {
                if (value != null && !ForgeInstalls.Any(f => f.Version == value.Version))
                    ForgeInstalls.Add(value);
                if (selectedForgeInstall != value)
                {
                    ForgeVersion = value == null ? null : value.Version;
                    selectedForgeInstall = value;
                    OnPropertyChanged("SelectedForgeInstall");
                }
            }
        }

        /// <summary>
        /// Reads straight from data, so it is only valid once the profile has been committed.
        /// </summary>
        public string Location
        {
            get { return data.Location; }
        }

        public bool IsNew
        {
            get { return data == null; }
        }

        /// <summary>
        /// Needs all three: a committed profile, its folder present on disk, and no pending
        /// reinstall request.
        /// </summary>
        public bool IsInstalled
        {
            get { return data != null && Directory.Exists(data.Location) && !needReinstalling; }
        }

        public ProfileData Data
        {
            get { return data; }
        }

        /// <summary>
        /// Returns null when VelroraVersion is null or the install manager does not know it.
        /// </summary>
        public string MinecraftVersion
        {
            get
            {
                var installdata = VelroraInstallManager.Current.GetWithServer(VelroraVersion);
                if (installdata == null) return null;
                return installdata.MinecraftVersion;
            }
        }

        /// <summary>
        /// Set for the game process started by Run. proc_Exited disposes it and clears it.
        /// </summary>
        public Process RunProcess { get; private set; }

        public string BaseForgeVersion
        {
            get
            {
                var installdata = VelroraInstallManager.Current.GetWithServer(VelroraVersion);
                if (installdata == null) return null;
                return installdata.BaseForgeVersion;
            }
        }

        /// <summary>
        /// Example: "Forge 10.13.4" becomes "10.13.4". A value without the prefix comes back
        /// unchanged.
        /// </summary>
        public string BaseForgeVersionStripped
        {
            get
            {
                var basever = BaseForgeVersion;
                if (basever == null) return null;
                return basever.Replace("Forge ", "");
            }
        }

        #endregion

        #region Methods

        // Convert this viewmodel to model
        public ProfileData ToModel(bool commitChanges = true)
        {
            // Builds a fresh ProfileData on every call. With commitChanges false, data is left as
            // it was, so the result can be compared or saved without committing the edits.
            var profile = new ProfileData();

            // Name the data
            profile.Name = Name;

            // Data directory
            if (data == null || data.Location == null)
                profile.Location = GetDefaultLocation(Name);
            else
                profile.Location = data.Location;

            profile.VelroraVersion = VelroraVersion;
            profile.ForgeVersion = ForgeVersion;
            // IsInstalled depends on the current data, so a profile never committed is saved as
            // not installed.
            profile.Installed = IsInstalled;
            profile.ForcedReinstall = ForcedReinstall;
            profile.KeepOutputDialog = KeepOutputDialog;

            // The list is copied item by item. The model gets its own list but holds the same
            // ModData objects.
            profile.Mods.Clear();
            foreach (var mod in Mods)
                profile.Mods.Add(mod);

            profile.IsCustomWindowSize = IsCustomWindowSize;
            profile.Width = Width;
            profile.Height = Height;

            profile.AdditionalArguments = AdditionalArguments;

            // Committing makes this the model that CancelChanges reloads and that Location, Run
            // and InstallAsync read.
            if (commitChanges)
                data = profile;
            return profile;
        }

        // Generate default location based on the given data
        public static string GetDefaultLocation(string name)
        {
            // Only spaces are replaced. For example, "My Pack" gives the base directory, then the
            // separator, then "My_Pack".
            return MCPaths.getBaseDirectory() + Path.DirectorySeparatorChar + name.Replace(' ', '_');
        }

        /// <summary>
        /// Reloads from the last committed model. A profile that was never committed keeps its
        /// edits, because there is nothing to return to. Reloading also restores needReinstalling
        /// from data.Installed.
        /// </summary>
        public void CancelChanges()
        {
            if (data != null)
                LoadFromModel(data);
        }

        /// <summary>
        /// Starts from the locally known installs. When the server is online, it adds each server
        /// version that no local install matches by Version, so a local entry wins over an online
        /// one.
        /// </summary>
        public void LoadVelroraInstalls()
        {
            var list = VelroraInstallManager.Current.GetVelroraInstalls();

            if (VelroraServer.IsOnline)
            {
                foreach (var version in VelroraServer.VersionList)
                {
                    bool exists = false;
                    foreach (var install in list)
                    {
                        if (install.Version == version.Velrora)
                        {
                            exists = true;
                        }
                    }

                    if (!exists)
                    {
                        list.Add(new VelroraOnlineVersionData(version));
                    }
                }
            }

            // Versions are compared as strings, not numbers. For example, "9.0" sorts ahead of
            // "10.0" in descending order because '9' is greater than '1'.
            list = list.OrderByDescending(i => i.Version).ToList();

            // A new collection is made here. This assignment must come before the selection below,
            // because that setter reads VelroraInstalls.
            VelroraInstalls = new ObservableCollection<VelroraInstallData>(list);

            // Restores the saved version. This runs the SelectedVelroraInstall setter chain, which
            // in turn loads the Forge list.
            SelectedVelroraInstall = data == null ? null : list.SingleOrDefault(o => o.Version == data.VelroraVersion);
        }

        /// <summary>
        /// Rebuilds the Forge list for the current Velrora version. The collection is cleared and
        /// refilled in place, so bindings to the existing instance keep working.
        /// </summary>
        public void LoadForgeInstalls()
        {
            var velroraInstall = VelroraInstallManager.Current.GetWithServer(VelroraVersion);
            // An unknown Velrora version only clears the pick. The Forge list itself is left as it
            // was.
            if (velroraInstall == null)
                SelectedForgeInstall = null;
            else
            {
                // Local installs are filtered by the base Forge version of the chosen Velrora
                // version.
                var list = ForgeInstallManager.Current.GetForgeInstalls(BaseForgeVersion);

                if (VelroraServer.IsOnline && VelroraServer.ForgeList != null)
                {
                    foreach (var version in VelroraServer.ForgeList)
                    {
                        // The "Forge " prefix is stripped from both sides, so "Forge 1.2" and
                        // "1.2" count as the same build. Only server builds with no such local
                        // match are considered.
                        if (!list.Any(installdata => installdata.Version.Replace("Forge ", "") == version.Forge.Replace("Forge ", "")))
                        {
                            var v = new ForgeOnlineVersionData(version);
                            // Online builds are added only if they are compatible with the
                            // required base Forge version.
                            if (v.IsCompatibleWith(BaseForgeVersion))
                                list.Add(v);
                        }
                    }
                }

                list = list.OrderByDescending(i => i.Version).ToList();

                // Only the first call creates the collection. Later calls clear and refill it in
                // place.
                if (ForgeInstalls == null)
                    ForgeInstalls = new ObservableCollection<ForgeInstallData>();
                else
                    ForgeInstalls.Clear();
                foreach (var f in list)
                    ForgeInstalls.Add(f);

                // The pick comes from the committed data, not from the current selection, so an
                // unsaved Forge pick is dropped here.
                if (data == null || data.ForgeVersion == null)
                    SelectedForgeInstall = null;
                else
                {
                    var selectedInstall = list.SingleOrDefault(o => o.Version == data.ForgeVersion);
                    SelectedForgeInstall = selectedInstall;
                }
            }
        }

        /// <summary>
        /// Deserializes the JSON of the locally installed Forge build named by ForgeVersion. Run
        /// and InstallAsync both depend on this.
        /// </summary>
        public ForgeVersion GetForgeVersion()
        {
            var forge = ForgeInstallManager.Current.Get(ForgeVersion);

            ForgeVersion version = null;

            // A missing install marks the profile for reinstall, then throws with a translated
            // message. Run catches this exception and shows it.
            if (forge == null)
            {
                RequestRefreshInstallation();
                throw new FileNotFoundException(Translate.GetTranslation("messagebox.missingforge"));
            }

            using (var r = new StreamReader(forge.JsonLocation))
            {
                version = JsonConvert.DeserializeObject<ForgeVersion>(r.ReadToEnd());
            }

            // Random mirror
            try  // Put inside a try statement because if it fails, we can counter this in InstallMCJar
            {
                version.Mirrors = Mirror.GetFromSite(version.Install.MirrorList);
                var random = new Random();
                // Picks one mirror at random, with equal odds. For example, with 3 mirrors Next(3)
                // gives an index from 0 to 2.
                version.Mirror = version.Mirrors[random.Next(version.Mirrors.Count)];
            }
            catch { }

            return version;
        }

        /// <summary>
        /// Removes only this profile's copy of the Velrora jar, matched by the file name of the
        /// installed jar.
        /// </summary>
        public void RemoveVelrora()
        {
            // Does nothing when the version is unknown, the profile was never committed, or its
            // folder is gone.
            var install = VelroraInstallManager.Current.GetWithServer(VelroraVersion);

            if (install == null || data == null || !Directory.Exists(data.Location)) return;

            string newLocation = data.Location + "\\mods\\" + Path.GetFileName(install.Location);

            if (File.Exists(newLocation))
                File.Delete(newLocation);
        }

        #region Methods - Installation

        /// <summary>
        /// Steps run in a fixed order: cache and verify the Velrora jar, clear the mods folder,
        /// copy the jar, fetch Forge, load its version, then install the game jar, libraries,
        /// assets and side mods. Requires a known Velrora version, a known Forge version and a
        /// non-null data.
        /// </summary>
        public async Task InstallAsync(IProgress<InstallProgress> progress, CancellationToken cancellationToken)
        {
            // ConfigureAwait(false) lets the rest of the install run off the caller's context.
            // Property setters reached below, such as ForcedReinstall, then raise their events
            // from a worker thread.
            await Task.Delay(100).ConfigureAwait(false);

            var velroraInstall = VelroraInstallManager.Current.GetWithServer(VelroraVersion);
            // An online Velrora version is downloaded into the library cache. A cached file is
            // reused when its MD5 matches the expected hash, after that hash is lowercased.
            if (velroraInstall.IsOnline)
            {
                var velroraOnlineInstall = (VelroraOnlineVersionData) velroraInstall;

                var cache = MCPaths.getLibraryCache() + "\\com\\pixelmonmod\\velrora\\" + velroraOnlineInstall.version.Filename;

                bool md5Checked = false;
                if (File.Exists(cache))
                {
                    md5Checked = FileChecker.MD5Equals(velroraOnlineInstall.version.MD5.ToLower(), cache, progress);
                }
                
                // Cancellation is checked between the long steps, so a cancel takes effect at the
                // next checkpoint, not in the middle of a copy.
                cancellationToken.ThrowIfCancellationRequested();

                if (!md5Checked)
                {
                    try
                    {
                        var d = new DownloadFile(VelroraServer.GetDownloadPath(velroraOnlineInstall.Location, "core"), cache, progress);
                        await d.RunAsync(cancellationToken);
                    }
                    catch (Exception err)
                    {
                        // Any download failure is wrapped in an InstallException with a translated
                        // message, keeping the original exception as its inner cause.
                        throw new InstallException(Translate.GetTranslation("messagebox.velroradownloadfailed"), err);
                    }

                    // Check if the file exists after downloading
                    if (File.Exists(cache))
                    {
                        md5Checked = FileChecker.MD5Equals(velroraOnlineInstall.version.MD5.ToLower(), cache, progress);
                        if (!md5Checked)
                        {
                            throw new InstallException(Translate.GetTranslation("messagebox.velroradownloadfailed"));
                        }
                    }
                }

                // Points the install at the cached jar and registers it, so later lookups and the
                // copy below use the local file.
                velroraInstall.Location = cache;
                VelroraInstallManager.Current.Add(cache, false);
            }

            // Create directories to prepare for copyutils
            reportProgress(progress, Translate.GetTranslation("install.createdirs"), 0);
            FileChecker.CreateDirectories(Location);

            var velroraJarLocation = Location + "\\mods\\" + Path.GetFileName(velroraInstall.Location);

            reportProgress(progress, Translate.GetTranslation("install.createdirs"), 50);
            // Every file in the mods folder is deleted, so no mod from an earlier install is left
            // behind. The Velrora jar and the profile's mods are put back later in this method.
            if (Directory.Exists(Location + "\\mods\\"))
            {
                foreach (var modpath in Directory.EnumerateFiles(Location + "\\mods\\"))
                    File.Delete(modpath);
            }
            FileChecker.CreateDirectories(velroraJarLocation);

            cancellationToken.ThrowIfCancellationRequested();

            reportProgress(progress, Translate.GetTranslation("install.createdirs"), 100);

            // Copy velrora Jar
            reportProgress(progress, Translate.GetTranslation("install.copyvelrora"), 0);
            // Copies when the jar is missing, when a reinstall is forced, or when the two files
            // differ in length. Only the size is compared.
            if (!File.Exists(velroraJarLocation) || ForcedReinstall ||
                new FileInfo(velroraInstall.Location).Length != new FileInfo(velroraJarLocation).Length)
            {
                File.Copy(velroraInstall.Location, velroraJarLocation, true);
            }

            cancellationToken.ThrowIfCancellationRequested();
            reportProgress(progress, Translate.GetTranslation("install.copyvelrora"), 100);

            // Download forge
            var forgeInstall = ForgeInstallManager.Current.GetWithServer(ForgeVersion);
            // An online Forge build is downloaded to the temp folder each time, with no cache
            // check. It is then checked to be a Forge installer jar and registered.
            if (forgeInstall.IsOnline)
            {
                var forgeOnlineInstall = (ForgeOnlineVersionData)forgeInstall;

                var cache = MCPaths.getTempDirectory() + "\\" + forgeOnlineInstall.version.Filename;
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    var d = new DownloadFile(VelroraServer.GetDownloadPath(forgeOnlineInstall.version.Filename, "forge"), cache, progress);
                    await d.RunAsync(cancellationToken);
                }
                catch (Exception err)
                {
                    throw new InstallException(Translate.GetTranslation("messagebox.forgedownloadfailed"), err);
                }

                // Validate Forge file
                if (File.Exists(cache) && !FileChecker.IsForgeInstallerJar(cache))
                    throw new InstallException(Translate.GetTranslation("messagebox.forgedownloadfailed"));
         
                ForgeInstallManager.Current.AddForgeInstall(cache);
            }

            // Create forge version
            var forge = GetForgeVersion();

            // Install Minecraft.jar
            await new InstallMCJar(forge, Location)
                .Run(ForcedReinstall, progress, cancellationToken)
                .ConfigureAwait(false);

            // Install libraries
            reportProgress(progress, Translate.GetTranslation("install.libraries"), 0, true);
            // Read from the indexes folder of the base directory, after InstallMCJar has run for
            // this profile.
            var minecraftVersion = VersionInfo.GetVersion(velroraInstall.MinecraftVersion, MCPaths.getBaseDirectory() + "\\indexes\\" + velroraInstall.MinecraftVersion + ".json");
            await new InstallLibraries(forge, minecraftVersion, Location)
                .Run(ForcedReinstall, progress, cancellationToken)
                .ConfigureAwait(false);

            // Install assets needed for sound
            reportProgress(progress, Translate.GetTranslation("install.assets"), 0, true);
            // Assets go to the shared base directory, not the profile folder, so profiles share
            // them.
            await new InstallAssets(forge, MCPaths.getBaseDirectory())
                .Run(ForcedReinstall, progress, cancellationToken)
                .ConfigureAwait(false);

            // Loop each mod
            data.Installed = true;
            reportProgress(progress, Translate.GetTranslation("install.mods"), 0, true);
            // The counter is read before it is incremented. With 4 mods, the reports after each
            // mod are 0, 25, 50 and 75.
            int i = 0;

            foreach (var mod in Mods)
            {
                cancellationToken.ThrowIfCancellationRequested();

                await mod.Install(progress, Data, cancellationToken);
                reportProgress(progress, Translate.GetTranslation("install.mods"), (int) (((float) i++/Mods.Count)*100), true);
            }

            // Create resource pack directory
            FileChecker.CreateDirectories(Location + "\\resourcepacks\\testpack");

            // Only reached when every step succeeded. Any exception leaves needReinstalling true.
            needReinstalling = false;
            ForcedReinstall = false;

            // Save the new information on the profile in disk on completing.
            ApplicationViewModel.Current.Save();
        }

        #endregion

        /// <summary>
        /// Makes IsInstalled false until the next successful InstallAsync. Version setters,
        /// GetForgeVersion and Run call it.
        /// </summary>
        public void RequestRefreshInstallation()
        {
            needReinstalling = true;
        }

        public void Run(UserData user)
        {
            ForgeVersion forgeVersion = null;
            try
            {
                // A missing Forge install stops the launch with a message box, before any Java
                // check.
                forgeVersion = GetForgeVersion();
            }
            catch (FileNotFoundException e)
            {
                MessageBox.Show(e.Message, Translate.GetTranslation("messagebox.cantstart"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            
            // Memory settings are adjusted before the probe, so the probe tests the same JavaArgs
            // that the launch will use.
            App.Settings.ModifyMemorySettings();

            // Starts javaw with the launch JavaArgs plus -version as a probe, and blocks until it
            // exits. Any non-zero exit code is reported as insufficient memory.
            var process = Process.Start(new ProcessStartInfo
            {
                Arguments = App.Settings.JavaArgs + " -version",
                FileName = Path.GetDirectoryName(MainWindow.Instance.JavaPath) + "\\javaw.exe",
                UseShellExecute = false,
            });

            process.WaitForExit();
            int exitCode = process.ExitCode;
            process.Dispose();
            if (exitCode != 0)
            {
                MessageBox.Show(Translate.GetTranslation("messagebox.insufficientmemory"), Translate.GetTranslation("messagebox.cantstart"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // The launch continues in this callback after the user is refreshed. Invalid
            // credentials end it silently.
            MainWindow.Instance.RefreshUser((result) =>
            {
                if (result == RefreshUserWindow.RefreshResult.InvalidCredentials)
                    return;


                // Merges the Forge version info with the base game version read from the indexes
                // JSON, so the classpath covers the libraries of both.
                var minecraft = VersionInfo.GetVersion(forgeVersion.Install.Minecraft, MCPaths.getBaseDirectory() + "\\indexes\\" + forgeVersion.Install.Minecraft + ".json");
                var combinedVersion = forgeVersion.VersionInfo.CombineWith(minecraft);

                // Create runtime arguments
                var arguments = forgeVersion.VersionInfo.MinecraftArguments;
                // Placeholders in the template are filled by plain text replacement. The directory
                // and asset paths are wrapped in quotes because they can contain spaces.
                arguments = arguments.Replace("${auth_player_name}", user.DisplayName);
                arguments = arguments.Replace("${version_name}", forgeVersion.VersionInfo.ID);
                arguments = arguments.Replace("${game_directory}", "\"" + Location + "\"");
                arguments = arguments.Replace("${assets_root}", "\"" + MCPaths.getBaseDirectory() + "\\assets\"");
                arguments = arguments.Replace("${assets_index_name}", forgeVersion.VersionInfo.Assets);
                arguments = arguments.Replace("${auth_uuid}", user.Id);
                arguments = arguments.Replace("${auth_access_token}", user.AccessToken);
                arguments = arguments.Replace("${user_properties}", "{}");
                arguments = arguments.Replace("${user_type}", "mojang");

                // Window size and extra arguments come from the committed data and are appended
                // after the template arguments.
                if (data.IsCustomWindowSize)
                {
                    arguments += $" --width {data.Width} --height {data.Height}";
                }

                if (!string.IsNullOrEmpty(data.AdditionalArguments))
                {
                    arguments += " " + data.AdditionalArguments;
                }

                // Create java arguments
                var javaArguments = App.Settings.JavaArgs + " -Djava.library.path=\"" + Location + "\\bin\\natives\" ";
                javaArguments += $" -Dminecraft.applet.TargetDirectory=\"{Location}\"";

                // The classpath takes every library that has no natives and passes ShouldInstall.
                // Example: artifact "a/b/c.jar" becomes a quoted path under the library cache
                // ending in "a\b\c.jar", followed by ";".
                var libraries = " -cp ";
                foreach (var library in combinedVersion.Libraries)
                {
                    if (library.Natives == null && library.ShouldInstall())
                    {
                        var paths = library.GetArtifactPath();

                        paths = "\"" + MCPaths.getLibraryCache() + "\\" + paths + "\"";
                        paths = paths.Replace("/", "\\");

                        // Check if it exists
                        if (!File.Exists(paths.Trim(new[] { '"' })))
                        {
                            // One missing library marks the profile for reinstall and cancels the
                            // launch with the library's name in the message.
                            RequestRefreshInstallation();
                            MessageBox.Show(Translate.GetTranslation("messagebox.missinglibrary", library.Name),
                            Translate.GetTranslation("messagebox.cantstart"), MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }

                        // The final classpath entry is the profile's minecraft.jar. The main class
                        // follows it, separated by a space.
                        libraries += paths + ";";
                    }
                }


                // Add minecraft.jar
                libraries += "\"" + Location + "\\bin\\minecraft.jar\" " + forgeVersion.VersionInfo.MainClass;

                // Start the process
                var startInfo = new ProcessStartInfo();
                // The argument order is: Java options, the -cp list, the main class, then the game
                // arguments.
                startInfo.Arguments = javaArguments + libraries + " " + arguments;
                startInfo.FileName = Path.GetDirectoryName(MainWindow.Instance.JavaPath) + "\\javaw.exe";
                // Both streams are redirected so dataReceived can collect them for the output
                // window and for crash detection.
                startInfo.RedirectStandardError = true;
                startInfo.RedirectStandardOutput = true;
                startInfo.UseShellExecute = false;
                startInfo.WorkingDirectory = Location;
                startInfo.WindowStyle = ProcessWindowStyle.Normal;

                // Create Output window
                outputWindow = new OutputWindow(this);
                // The window is owned by the main window. Its first line is the full command line
                // that is about to run.
                outputWindow.Owner = MainWindow.Instance;
                outputWindow.Show();
                outputWindow.addLine("javaw.exe " + startInfo.Arguments);
                // Logs from any earlier run are cleared before the new process starts writing.
                javaLogs = "";
                errorLog = "";

                // Create the process wrapper
                RunProcess = new Process();
                RunProcess.StartInfo = startInfo;
                // EnableRaisingEvents is needed for Exited to fire, which is how proc_Exited gets
                // its exit code.
                RunProcess.EnableRaisingEvents = true;
                RunProcess.ErrorDataReceived += dataReceived;
                RunProcess.OutputDataReceived += dataReceived;
                RunProcess.Exited += proc_Exited;

                // Start the process
                Task.Run(() =>
                {
                    // Start and the async line reads run on a worker thread. The reads begin only
                    // after Start, as they must.
                    RunProcess.Start();
                    RunProcess.BeginErrorReadLine();
                    RunProcess.BeginOutputReadLine();
                });
            });
        }

        /// <summary>
        /// Deletes the whole profile folder and everything under it. It does nothing for a profile
        /// that was never committed.
        /// </summary>
        public void DeleteLocalFiles()
        {
            if (data != null && Directory.Exists(data.Location))
                Directory.Delete(data.Location, true);
        }

        /// <summary>
        /// Creates an empty collection when Mods is null, so the check never fails on null.
        /// Matching uses ModData.Equals.
        /// </summary>
        public bool ContainsMod(ModData newMod)
        {
            if (Mods == null)
            {
                Mods = new ObservableCollection<ModData>();
            }
            return Mods.Any(mod => mod.Equals(newMod));
        }

        /// <summary>
        /// Makes sure the folder exists before its path is passed to Process.Start.
        /// </summary>
        public void OpenFolder()
        {
            FileChecker.CreateDirectories(data.Location + "\\");
            Process.Start(data.Location);
        }

        /// <summary>
        /// Every merged dictionary is cleared first. Then either the profile's style.xaml or the
        /// app's basecolours.xaml is added, and the app's own style.xaml is always added last, so
        /// its keys win over earlier ones.
        /// </summary>
        public void LoadStyle()
        {
            string style = data.Location + "\\style.xaml";

            // Clear resources
            App.Current.Resources.MergedDictionaries.Clear();

            if (File.Exists(style))
            {
                Uri filePath = new Uri(style, UriKind.Absolute);
                try
                {
                    // DTD processing is turned off while the profile's XAML file is read.
                    using (var reader = new XmlTextReader(filePath.LocalPath) { DtdProcessing = DtdProcessing.Prohibit })
                    {
                        var resources = (ResourceDictionary)XamlReader.Load(reader);
                        App.Current.Resources.MergedDictionaries.Add(resources);
                    }
                }
                catch
                {
                    // Any failure while loading the profile style falls back to basecolours.xaml
                    // after a warning, so the theme is never left empty.
                    MessageBox.Show(Translate.GetTranslation("messagebox.pixpack.corruptedstyle"), "Pixpack");
                    using (var reader = new XmlTextReader(AppDomain.CurrentDomain.BaseDirectory + "basecolours.xaml"))
                        App.Current.Resources.MergedDictionaries.Add((ResourceDictionary)XamlReader.Load(reader));
                }
            }
            else
            {
                using (var reader = new XmlTextReader(AppDomain.CurrentDomain.BaseDirectory + "basecolours.xaml"))
                    App.Current.Resources.MergedDictionaries.Add((ResourceDictionary)XamlReader.Load(reader));
            }
            using (var reader = new XmlTextReader(AppDomain.CurrentDomain.BaseDirectory + "style.xaml"))
                App.Current.Resources.MergedDictionaries.Add((ResourceDictionary)XamlReader.Load(reader));
            // Grab banner and load it into main window
            string banner = HasBanner() ? Path.Combine(data.Location, "banner.png") : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "banner.png");
            // The profile's banner.png is used when present, otherwise the one in the application
            // folder.
            MainWindow.Instance.LoadBanner(ImageHelper.GetBannerImage(banner));
        }

        #endregion

        #region Process Methods

        /// <summary>
        /// A null progress is allowed, and reports are then dropped.
        /// </summary>
        private void reportProgress(IProgress<InstallProgress> progress, string message, int value, bool isTitle = false)
        {
            if (progress != null)
                progress.Report(new InstallProgress(message, value, isTitle));
        }

        /// <summary>
        /// Copies every editable field from the model. Mods are refilled in place so bindings to
        /// the collection stay attached.
        /// </summary>
        private void LoadFromModel(ProfileData profile)
        {
            Name = profile.Name;
            VelroraVersion = profile.VelroraVersion;
            ForgeVersion = profile.ForgeVersion;
            KeepOutputDialog = profile.KeepOutputDialog;
            ForcedReinstall = profile.ForcedReinstall;
            // This must come after the version setters. They call RequestRefreshInstallation, and
            // this line overwrites that with the model's Installed flag.
            needReinstalling = !profile.Installed;

            mods.Clear();
            foreach (var mod in profile.Mods)
                mods.Add(mod);

            IsCustomWindowSize = profile.IsCustomWindowSize;
            Width = profile.Width;
            Height = profile.Height;

            AdditionalArguments = profile.AdditionalArguments;
        }

        private bool HasBanner()
        {
            if (File.Exists(data.Location + "\\banner.png"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called on a worker thread when the game exits. UI work is sent to the dispatcher with
        /// Invoke.
        /// </summary>
        private void proc_Exited(object sender, EventArgs e)
        {
            // WaitForExit with no timeout also waits for the redirected output to be handled, so
            // javaLogs is complete before it is searched.
            RunProcess.WaitForExit();
            int exitCode = RunProcess.ExitCode;
            RunProcess.Dispose();
            RunProcess = null;

            Application.Current.Dispatcher.Invoke(() =>
            {
                // The window closes on its own only after a clean exit, and only when the user has
                // not asked to keep it.
                if (!KeepOutputDialog && outputWindow != null)
                    if (exitCode == 0)
                        outputWindow.Close();
            });

            // If crash, launch the crash window
            const string crashStart = "#@!@# Game crashed! Crash report saved to: #@!@# ";
            // The report path runs from the end of the marker to the next newline. dataReceived
            // ends every line with "\n", so that newline is always found. Example: "…marker
            // C:\r\crash.txt\n" gives "C:\r\crash.txt".
            int start = javaLogs.IndexOf(crashStart);
            string crashlogs = javaLogs;
            if (start >= 0)
            {
                start += crashStart.Length;
                int end = javaLogs.IndexOf('\n', start);
                string pathcrashreport = javaLogs.Substring(start, end - start);
                // When the report file exists, its text replaces the whole log as the content
                // shown in the crash window.
                if (File.Exists(pathcrashreport))
                {
                    crashlogs = File.ReadAllText(pathcrashreport);
                }
            }

            Application.Current.Dispatcher.Invoke(() =>
            {

                // Launch the crash browser
                if (exitCode != 0)
                {
                    try
                    {
                        var crashbrowser = new ErrorReportWindow(MainWindow.Instance, crashlogs, VelroraVersion);
                        crashbrowser.ShowDialog();
                    }
                    catch { }
                }

                // If paused, play the music
                MainWindow.Instance.Soundhandler.PlayOrPause();
            });
        }

        /// <summary>
        /// Both streams feed this handler, each from its own thread, so the append is locked. e.Data
        /// is null when a stream closes, which adds an empty line.
        /// </summary>
        private void dataReceived(object sender, DataReceivedEventArgs e)
        {
            // Lines from both streams end up in one log, in the order they arrive.
            lock (javaLogsLock)
                javaLogs += e.Data + "\n";

            if (outputWindow != null)
                outputWindow.addLine(e.Data);
        }

        #endregion
    }
}
