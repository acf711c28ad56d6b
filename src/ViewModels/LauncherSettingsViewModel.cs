/*
 * Manages the launcher's persisted settings (Java location, JVM heap arguments, volume, language,
 * experimental mode and window bounds) and exposes them as bindable properties. The constructor
 * seeds window defaults, calls Load to read settings.json or migrate a legacy settings.dat, then
 * clamps the window to the virtual screen. Most setters change a backing field, call Save to
 * rewrite the JSON file and raise change notifications. Heap sizes are not stored separately:
 * MinMemory and MaxMemory parse and rewrite the -Xms/-Xmx flags inside the Java argument string.
 * Whether the Java found is 32-bit comes from running that java.exe, and this caps the memory
 * limits.
 */
using Microsoft.ApplicationInsights;
using Microsoft.Win32;
using Newtonsoft.Json;
using RenroLor.Legacy;
using RenroLor.Models;
using RenroLor.Views;
using RenroLor.Views.Settings;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows;

namespace RenroLor.ViewModels {
    public class LauncherSettingsViewModel : ViewModelBase {
        #region Constants
        /// <summary>
        /// Floor for -Xms: smaller values passed to MinMemory are raised to this.
        /// </summary>
        private const int DefaultMinMemory = 256;
        /// <summary>
        /// Floor for -Xmx, and the default maximum when Java is 32-bit or system memory is 2500 or
        /// less.
        /// </summary>
        private const int RequiredMaxMemory = 1024;
        // The heap size units that -Xmx and -Xms are read and replaced up to.
        private static readonly char[] MemoryUnits = { 'M', 'm', 'G', 'g' };
        private const string DataFileName = "settings.json";
        #endregion
        #region Fields
        /// <summary>
        /// Model read from and written to settings.json; Language and ExperimentalMode read it
        /// directly. It stays null only until Load or Save assigns it.
        /// </summary>
        private LauncherSettingsData data;
        private string customJavaLocation;
        private string javaArgs;
        private float volume = 0.7f;
        #endregion
        #region Properties
        //If there is no custom location, we will attempt to find the default MC Java
        public string JavaLocation {
            // Search order: an existing custom file, then the newest-listed subfolder of the
            // runtime folder under Program Files (x86), then the registry, then PATH; null if
            // nothing is found.
            get {
                if (!string.IsNullOrEmpty(CustomJavaLocation) && File.Exists(CustomJavaLocation))
                    return CustomJavaLocation;

                string mcJavaPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Minecraft\\runtime", Environment.Is64BitOperatingSystem ? "jre-x64" : "jre-x32");
                if (Directory.Exists(mcJavaPath)) {
                    string[] directories = Directory.GetDirectories(mcJavaPath);
                    if (directories.Any()) {
                        mcJavaPath = Path.Combine(directories.Last(), "bin\\java.exe");
                        if (File.Exists(mcJavaPath))
                            return mcJavaPath;
                    }
                }

                // The registry view matches the OS bitness, so a 64-bit OS reads the 64-bit hive.
                RegistryKey registry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                if (Environment.Is64BitOperatingSystem)
                    registry = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

                // A missing key makes the chained calls throw; the empty catch then skips both
                // registry lookups and falls through to the PATH search.
                try {
                    using (RegistryKey registryKey = registry.OpenSubKey("SOFTWARE\\JavaSoft\\Java Runtime Environment\\")) { //64bit PC
                        string currentVersion = registryKey.GetValue("CurrentVersion").ToString();
                        using (RegistryKey versionKey = registryKey.OpenSubKey(currentVersion)) {
                            string javaPath = versionKey.GetValue("JavaHome").ToString() + "\\bin\\java.exe";
                            if (!string.IsNullOrEmpty(javaPath) && CheckJavaAt(javaPath)) {
                                return javaPath;
                            }
                        }
                    }

                    using (RegistryKey registryKey = registry.OpenSubKey("SOFTWARE\\Wow6432Node\\JavaSoft\\Java Runtime Environment\\")) { //32bit PC
                        string currentVersion = registryKey.GetValue("CurrentVersion").ToString();
                        using (RegistryKey versionKey = registryKey.OpenSubKey(currentVersion)) {
                            string javaPath = versionKey.GetValue("JavaHome").ToString() + "\\bin\\java.exe";
                            if (!string.IsNullOrEmpty(javaPath) && CheckJavaAt(javaPath)) {
                                return javaPath;
                            }
                        }
                    }
                } catch { }

                //try and find any java inside the PATH directories
                foreach (string winPath in Environment.GetEnvironmentVariable("PATH").Split(';')) {
                    try {
                        string javaPath = Path.Combine(winPath, "java.exe");
                        if (File.Exists(javaPath)) {
                            if (!string.IsNullOrEmpty(javaPath) && CheckJavaAt(javaPath)) {
                                return javaPath;
                            }
                        }
                    } catch { }
                }

                return null;
            }
        }

        /// <summary>
        /// Changing the location saves, then re-clamps memory, and notifies MaxSupportingMemory and
        /// ShowWarning because both depend on the bitness of the Java now resolved.
        /// </summary>
        public string CustomJavaLocation {
            get { return customJavaLocation; }
            set {
                if (customJavaLocation != value) {
                    customJavaLocation = value;
                    Save();
                    ModifyMemorySettings();
                    OnPropertyChanged("CustomJavaLocation");
                    OnPropertyChanged("MaxSupportingMemory");
                    OnPropertyChanged("ShowWarning");
                }
            }
        }

        /// <summary>
        /// True only on a 64-bit OS whose resolved Java fails the 64-bit test, which starts a Java
        /// process on each read.
        /// </summary>
        public bool ShowWarning {
            get {
                return Environment.Is64BitOperatingSystem && Is32BitJava();
            }
        }

        public float Volume {
            get { return volume; }
            set {
                if (volume != value) {
                    volume = value;
                    // The new volume is pushed to the main window's sound handler at once, before
                    // it is saved.
                    MainWindow.Instance.Soundhandler.Volume = value;
                    Save();
                    OnPropertyChanged("Volume");
                }
            }
        }

        public string Language {
            get { return data.Language; }
            set {
                if (data.Language != value) {
                    data.Language = value;
                    Save();
                }
            }
        }

        public string LauncherVersion {
            get {
                string lversion = VersionHelper.GetLauncherVersionString();
                // Falls back to "unknown" when the version helper returns null.
                return lang.Translate.GetTranslation("label.version") + ": " + (lversion ?? "unknown");
            }
        }

        public bool ExperimentalMode {
            get {
                return data.ExperimentalMode;
            }
            set {
                if (data.ExperimentalMode != value) {
                    // Only turning the mode off can be cancelled: if the custom arguments are
                    // non-empty and differ from the default string built with the current
                    // MaxMemory, the user is asked, and Cancel leaves the mode on.
                    if (!value && (javaArgs != $"-XX:HeapDumpPath=MojangTricksIntelDriversForPerformance_javaw.exe_minecraft.exe.heapdump -XX:MaxPermSize=128m -Xmx{MaxMemory}M -Xms{GetDefaultMinMemory()}M" && !string.IsNullOrEmpty(javaArgs) && MessageBox.Show(lang.Translate.GetTranslation("messagebox.settings.usedefaultjavaarguments"), lang.Translate.GetTranslation("messagebox.settings.advancedmode"), MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)) {
                        return;
                    }
                    data.ExperimentalMode = value;
                    Save();
                    OnPropertyChanged("ExperimentalMode");
                }
            }
        }

        public string JavaArgs {
            get {
                // In experimental mode the raw custom string is returned, seeded with defaults the
                // first time it is empty.
                if (ExperimentalMode) {
                    if(String.IsNullOrEmpty(javaArgs))
                        javaArgs = $"-XX:HeapDumpPath=MojangTricksIntelDriversForPerformance_javaw.exe_minecraft.exe.heapdump -XX:MaxPermSize=128m -Xmx{GetDefaultMaxMemory()}M -Xms{GetDefaultMinMemory()}M";
                    return javaArgs;
                }
                // Otherwise the string is rebuilt from just the stored -Xmx value with -Xms fixed
                // at the default; for example stored "-Xmx4G" yields "-Xmx4096M -Xms256M".
                int maxMemory = GetMemoryNumber("Xmx");
                if (maxMemory < 0)
                    maxMemory = GetDefaultMaxMemory();
                return string.Concat($"-XX:HeapDumpPath=MojangTricksIntelDriversForPerformance_javaw.exe_minecraft.exe.heapdump -XX:MaxPermSize=128m -Xmx{maxMemory}M", $" -Xms{GetDefaultMinMemory()}M");
            }
            set {
                if (javaArgs != value) {
                    javaArgs = value;
                    Save();
                    OnPropertyChanged("JavaArgs");
                    // Both memory properties are re-raised because they are parsed out of this
                    // string.
                    OnPropertyChanged("MinMemory");
                    OnPropertyChanged("MaxMemory");
                }
            }
        }

        public int MinMemory {
            get {
                try {
                    // Reads the raw field, so a -Xms written in normal mode is still visible here
                    // although the JavaArgs getter outputs 256 there; parse failures fall back to
                    // the default.
                    int minMemory = GetMemoryNumber("Xms");
                    if (minMemory < 0)
                        minMemory = DefaultMinMemory;
                    return minMemory;
                } catch { return DefaultMinMemory; }
            }
            set {
                if (MinMemory != value) {
                    // Values below 256 are stored as 256. The check against MaxMemory then keeps
                    // max at least min; the two setters stop recursing once the pair is in order.
                    SetMemoryNumber("Xms", value < DefaultMinMemory ? DefaultMinMemory : value);
                    OnPropertyChanged("MinMemory");
                    if (MaxMemory < value)
                        MaxMemory = value;
                }
            }
        }

        public int MaxMemory {
            get {
                try {
                    int maxMemory = GetMemoryNumber("Xmx");
                    if (maxMemory < 0)
                        maxMemory = GetDefaultMaxMemory();
                    return maxMemory;
                } catch {
                    return GetDefaultMaxMemory();
                }
            }
            set {
                if (MaxMemory != value) {
                    // Values below 1024 are stored as 1024. Example: min 256, max 2048, setting
                    // max to 512 stores 1024, and min is left alone because 256 is not above 512.
                    SetMemoryNumber("Xmx", value < RequiredMaxMemory ? RequiredMaxMemory : value);
                    OnPropertyChanged("MaxMemory");
                    if (MinMemory > value)
                        MinMemory = value;
                }
            }
        }

        public int MaxSupportingMemory {
            get {
                // Limited to 1200 when the resolved Java is 32-bit; otherwise the full system
                // memory figure.
                int systemMemory = (int)SystemUtils.GetSystemMemory();
                if (Is32BitJava() && systemMemory > 1200)
                    return 1200;
                return systemMemory;
            }
        }

        public double WindowTop { get; set; }
        public double WindowLeft { get; set; }
        public double WindowWidth { get; set; }
        public double WindowHeight { get; set; }
        public WindowState WindowState { get; set; }
        #endregion
        #region Constructors
        /// <summary>
        /// Window defaults are set before Load so a missing or unreadable file still leaves usable
        /// bounds, and sizing runs before moving so the position checks use the clamped size.
        /// </summary>
        public LauncherSettingsViewModel() {
            WindowTop = 100;
            WindowLeft = 100;
            WindowWidth = 1024;
            WindowHeight = 768;
            WindowState = WindowState.Normal;
            Load();
            SizeToFit();
            MoveIntoView();
        }
        #endregion
        #region Settings Serialization
        /// <summary>
        /// Populates the settings view model with data from file.
        /// </summary>
        private void Load() {
            // A corrupt JSON file is copied to settings.json.bak and reported to telemetry with
            // its raw text; Save then rewrites the file from current values and a fresh model is
            // used.
            if (File.Exists(MCPaths.getBaseDirectory() + "\\" + DataFileName)) {
                string jsonSerializedData = File.ReadAllText(MCPaths.getBaseDirectory() + "\\" + DataFileName);
                LauncherSettingsData data = null;
                try {
                    data = JsonHelper.DeserializeObject<LauncherSettingsData>(jsonSerializedData);
                } catch (JsonException ex) {
                    try {
                        File.Copy(MCPaths.getBaseDirectory() + "\\" + DataFileName, MCPaths.getBaseDirectory() + "\\" + DataFileName + ".bak", true);
                        TelemetryClient tc = new TelemetryClient();
                        tc.TrackException(ex, new Dictionary<string, string> { { "JsonString", jsonSerializedData } });
                    } catch { }
                    Save();
                    MessageBox.Show(lang.Translate.GetTranslation("messagebox.corruptedsettings"), lang.Translate.GetTranslation("messagebox.corruptedconfig"));
                }
                PopulateFromModel(data ?? new LauncherSettingsData());
            } else if (File.Exists(MCPaths.getBaseDirectory() + "\\settings.dat")) {
                // The legacy binary file is read through a custom binder, copied field by field
                // into the new model, saved as JSON, and deleted only after the using block has
                // closed the stream.
                using (Stream stream = File.Open(MCPaths.getBaseDirectory() + "\\settings.dat", System.IO.FileMode.Open)) {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    binaryFormatter.Binder = new BinaryFormatterTypeConverter();
                    try {
                        LauncherSettingsData data = new LauncherSettingsData();

                        LauncherSettings legacySettings = (LauncherSettings)binaryFormatter.Deserialize(stream);
                        if (legacySettings != null) {
                            data.CustomJavaLocation = legacySettings.CustomJavaLocation;
                            data.Volume = legacySettings.Volume;
                            data.JavaArgs = legacySettings.JavaArgs;
                            data.WindowWidth = legacySettings.windowWidth;
                            data.WindowHeight = legacySettings.windowHeight;
                            data.WindowTop = legacySettings.windowTop;
                            data.WindowLeft = legacySettings.windowLeft;
                            data.WindowState = legacySettings.windowState;
                        }

                        PopulateFromModel(data);
                    } catch { }

                    Save();
                }
                // The legacy file is deleted even when deserialization failed, since that failure
                // is swallowed.
                File.Delete(MCPaths.getBaseDirectory() + "\\settings.dat");
            } else Save();
        }

        /// <summary>
        /// Writes the fields directly rather than through the setters, so loading neither saves nor
        /// raises notifications.
        /// </summary>
        private void PopulateFromModel(LauncherSettingsData data) {
            this.data = data;
            customJavaLocation = data.CustomJavaLocation;
            volume = data.Volume;
            javaArgs = data.JavaArgs;
            WindowTop = data.WindowTop;
            WindowLeft = data.WindowLeft;
            WindowWidth = data.WindowWidth;
            WindowHeight = data.WindowHeight;
            WindowState = data.WindowState;
        }
        #endregion
        /// <summary>
        /// Serializes the current state of the settings object to a JSON string
        /// and writes it to a file.
        /// </summary>
        public void Save() {
            if (data == null)
                data = new LauncherSettingsData();

            // Geometry is left unchanged while minimized, so the last normal bounds are what gets
            // persisted.
            if (WindowState != WindowState.Minimized) {
                data.WindowTop = WindowTop;
                data.WindowLeft = WindowLeft;
                data.WindowWidth = WindowWidth;
                data.WindowHeight = WindowHeight;
                data.WindowState = WindowState;
            }
            data.CustomJavaLocation = CustomJavaLocation;
            data.Volume = Volume;
            // Goes through the JavaArgs getter, so in normal mode the rebuilt string, not the raw
            // field, is written.
            data.JavaArgs = JavaArgs;

            var serializedData = JsonHelper.SerializeObject(data);
            File.WriteAllText(MCPaths.getBaseDirectory() + "\\" + DataFileName, serializedData, Encoding.UTF8);
        }

        /// <summary>
        /// Experimental mode resets -Xms to 256; normal mode caps it at the supported limit. -Xmx
        /// is capped in both, though its setter keeps it at least 1024. Example: 32-bit Java and
        /// max 2048 gives max 1200.
        /// </summary>
        public void ModifyMemorySettings() {
            int maxSupporting = MaxSupportingMemory;
            if (ExperimentalMode) {
                if (MinMemory != DefaultMinMemory)
                    MinMemory = DefaultMinMemory;
            } else if (MinMemory > maxSupporting)
                MinMemory = maxSupporting;

            if (MaxMemory > maxSupporting)
                MaxMemory = maxSupporting;
        }

        /// <summary>
        /// Only shrinks the size; the position is left to MoveIntoView.
        /// </summary>
        public void SizeToFit() {
            //Adjusting window size if its bigger than current resolution
            if (WindowHeight > SystemParameters.VirtualScreenHeight)
                WindowHeight = SystemParameters.VirtualScreenHeight;
            if (WindowWidth > SystemParameters.VirtualScreenWidth)
                WindowWidth = SystemParameters.VirtualScreenWidth;
        }

        /// <summary>
        /// A window whose centre lies past the bottom or right edge is moved so its far edge lines
        /// up with that edge; the top and left are then clamped. Example: screen left 0, width
        /// 1920, window left 1500, width 1024: the centre 2012 exceeds 1920, so left becomes 896.
        /// </summary>
        public void MoveIntoView() {
            //Moving window into view if out of bounds
            if (WindowTop + (WindowHeight / 2) > SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight)
                WindowTop = SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight - WindowHeight;
            if (WindowLeft + (WindowWidth / 2) > SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth)
                WindowLeft = SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - WindowWidth;
            if (WindowTop < SystemParameters.VirtualScreenTop)
                WindowTop = SystemParameters.VirtualScreenTop;
            if (WindowLeft < SystemParameters.VirtualScreenLeft)
                WindowLeft = SystemParameters.VirtualScreenLeft;
        }

        private int GetDefaultMinMemory() {
            return DefaultMinMemory;
        }

        private int GetDefaultMaxMemory() {
            if (Is32BitJava()) {
                return RequiredMaxMemory;
            } else if (SystemUtils.GetSystemMemory() > 2500) {
                return 2048;
            }
            return RequiredMaxMemory;
        }

        /// <summary>
        /// Returns false when no usable Java is found, true on a 32-bit OS, and otherwise runs
        /// "java -d64 -version" with no window and treats a non-zero exit code as 32-bit.
        /// </summary>
        private bool Is32BitJava() {
            if (string.IsNullOrEmpty(JavaLocation) || !CheckJavaAt(JavaLocation))
                return false;

            if (!Environment.Is64BitOperatingSystem)
                return true;

            Process p = Process.Start(new ProcessStartInfo(JavaLocation) {
                Arguments = "-d64 -version",
                CreateNoWindow = true,
                UseShellExecute = false
            });
            
            // Blocks the calling thread until the Java process ends.
            p.WaitForExit();
            int exitCode = p.ExitCode;
            p.Dispose();

            return exitCode != 0;
        }

        /// <summary>
        /// A path counts as Java only when the file exists and unpack200.exe sits in the same
        /// directory.
        /// </summary>
        private bool CheckJavaAt(string javaPath) {
            string javaPathRoot = Path.GetDirectoryName(javaPath);
            if (File.Exists(javaPath) && File.Exists(javaPathRoot + "\\unpack200.exe")) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the chosen path when the dialog is accepted with a valid Java (also saving it as
        /// the custom location), null when accepted with an invalid path, and currentPath when
        /// cancelled.
        /// </summary>
        public string ShowSelectJava(BaseWindow owner, string currentPath) {
            SelectJavaWindow selectJavaWindow = new SelectJavaWindow(currentPath) { Owner = owner };
            // The dialog copies the owner's position and width and is 30 units shorter, and
            // forwards its moves to the owner's handler.
            selectJavaWindow.Height = owner.Height - 30;
            selectJavaWindow.Width = owner.Width;
            selectJavaWindow.Top = owner.Top;
            selectJavaWindow.Left = owner.Left;
            selectJavaWindow.LocationChanged += owner.SubWindowLocationChanged;
            if (selectJavaWindow.ShowDialog() == true) {
                if (!string.IsNullOrEmpty(selectJavaWindow.JavaPath) && CheckJavaAt(selectJavaWindow.JavaPath)) {
                    CustomJavaLocation = selectJavaWindow.JavaPath;
                    return selectJavaWindow.JavaPath;
                }
                return null;
            }
            return currentPath;
        }

        /// <summary>
        /// With no arguments yet, the default for the requested flag is returned. Otherwise -1
        /// means the flag is absent; it must be preceded by a space to be found.
        /// </summary>
        private int GetMemoryNumber(string type) {
            if (javaArgs == null) {
                switch (type) {
                    case "Xmx":
                        return GetDefaultMaxMemory();
                    case "Xms":
                        return GetDefaultMinMemory();
                    default:
                        throw new ArgumentOutOfRangeException(nameof(type), type, "Invalid memory type");
                }
            }

            // A malformed number makes int.Parse throw, which MinMemory and MaxMemory catch.
            int flagIndex = javaArgs.IndexOf(" -" + type);
            if (flagIndex < 0)
                return -1;

            int unitIndex = javaArgs.IndexOfAny(MemoryUnits, flagIndex + 5);
            // The offset 5 is the length of " -Xmx" or " -Xms", and the number runs up to the
            // first unit after the flag, M or G in either case. For example, in
            // "... -Xmx2048M -Xms256M" it reads 2048, and "-Xmx2g" reads 2048 too.
            int number = int.Parse(javaArgs.Substring(flagIndex + 5, unitIndex - flagIndex - 5));
            return char.ToUpper(javaArgs[unitIndex]) == 'G' ? number * 1024 : number;
        }

        private void SetMemoryNumber(string type, int value) {
            // Reads and writes through the JavaArgs property, so every change is saved and
            // notified, and in normal mode the rebuilt string is what gets edited.
            int flagIndex = JavaArgs.IndexOf(" -" + type);
            string newCmd = "-" + type + value + "M";
            // Custom arguments without the flag get it added at the end.
            if (flagIndex < 0) {
                JavaArgs = JavaArgs + " " + newCmd;
                return;
            }
            int unitIndex = JavaArgs.IndexOfAny(MemoryUnits, flagIndex + 5);
            // The old token runs from the dash through the unit, e.g. "-Xmx1024M", and every
            // occurrence of it is replaced with the new value.
            string oldCmd = JavaArgs.Substring(flagIndex + 1, unitIndex - flagIndex);
            JavaArgs = JavaArgs.Replace(oldCmd, newCmd);
        }
    }
}
