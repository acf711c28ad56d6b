/*
 * Represents one mod in a profile, either a local jar or an online entry, and installs it into or
 * removes it from the profile's mods folder. A record counts as online when Min_version is set.
 * Online mods are named by Title, downloaded into a shared cache under MCPaths.getLibraryCache()
 * and then copied in. Local mods are copied from their own Location, with name, version and URL
 * read from the jar's mcmod.info.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RenroLor.Logics;
using RenroLor.Models.Velrora;

namespace RenroLor.Models.Profiles
{
    public class ModData
    {
        private string name;
        public string Name
        {
            get
            {
                // Online records show their Title, so the stored name is ignored once Min_version
                // is set.
                if (IsOnline)
                {
                    return Title;
                }
                return name;
            }
            set
            {
                name = value;
            }
        }
        public string Filename { get; set; }
        public string Version { get; set; }
        public string Location { get; set; }
        public string URL { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Min_version { get; set; }
        public string Max_version { get; set; }
        public string Author { get; set; }
        public string Md5 { get; set; }
        public string Sha1 { get; set; }
        public string Beta { get; set; }
        public string DownloadURL { get; set; }
        /// <summary>
        /// Min_version marks an online record; the jar constructor does not set it.
        /// </summary>
        public bool IsOnline { get { return Min_version != null; } }
        /// <summary>
        /// JsonIgnore keeps this property and the other computed properties below out of
        /// Newtonsoft.Json output.
        /// </summary>
        [JsonIgnore]
        public bool DoesFileExist
        {
            get {
                return File.Exists(this.Location);
            }
        }
        [JsonIgnore]
        public string DisplayString
        {
            get
            {
                string t = this.Name;
                if (this.Version != null) t += " " + this.Version;
                return t;
            }
        }
        [JsonIgnore]
        public bool IsBeta
        {
            get
            {
                // Any value other than null and "0" counts as beta.
                return Beta != null && Beta != "0";
            }
        }

        public ModData()
        {
        }

        public ModData(string location)
        {
            Location = location;
            // ReadProperties already falls back to the file name when no name line is found. This
            // branch therefore only covers a jar that cannot be read or has no mcmod.info.
            if (!ReadPropertiesFromJar())
            {
                Name = Path.GetFileNameWithoutExtension(Location);
            }
        }

        internal bool ReadPropertiesFromJar()
        {
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(Location))
                {
                    // Only mcmod.info in the archive root is used. Any exception while opening or
                    // reading, such as for a file that is not a zip, ends in false.
                    ZipArchiveEntry mcmodInfo = zip.GetEntry("mcmod.info");
                    if (mcmodInfo == null)
                    {
                        return false;
                    }
                    using (StreamReader reader = new StreamReader(mcmodInfo.Open(), Encoding.UTF8))
                    {
                        string propsString = reader.ReadToEnd();
                        return ReadProperties(propsString);
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        private bool ReadProperties(string propsString)
        {
            // Scans line by line instead of parsing JSON. A line containing a quoted name, version
            // or url key has the key, every quote and every comma removed, and is then trimmed.
            // Example: "name": "Foo, Bar", gives Foo Bar. A later matching line overwrites an
            // earlier one.
            string[] propLines = propsString.Split('\n');

            foreach (string line in propLines)
            {
                if (line.Contains("\"name\""))
                {
                    Name = line.Replace("\"name\":", "").Replace("\"", "").Replace(",", "").Trim();
                }
                else if (line.Contains("\"version\""))
                {
                    Version = line.Replace("\"version\":", "").Replace("\"", "").Replace(",", "").Trim();
                }
                else if (line.Contains("\"url\""))
                {
                    URL = line.Replace("\"url\":", "").Replace("\"", "").Replace(",", "").Trim();
                }
            }
            if(Name == null)
            {
                Name = Path.GetFileNameWithoutExtension(Location);
            }
            // Always true once mcmod.info was read, even if no key line matched.
            return true;
        }

        internal void Uninstall(ProfileData profile)
        {
            if (IsOnline)
            {
                // Online mods are found by Filename and local ones by the file name of their
                // source Location. A missing file is skipped without error.
                if (IsPlainFileName(this.Filename) && File.Exists(profile.Location + "\\mods\\" + this.Filename))
                {
                    File.Delete(profile.Location + "\\mods\\" + this.Filename);
                }
            }
            else
            {
                if (File.Exists(profile.Location + "\\mods\\" + Path.GetFileName(this.Location)))
                {
                    File.Delete(profile.Location + "\\mods\\" + Path.GetFileName(this.Location));
                }
            }
        }

        internal void PreInstall(ProfileData profile)
        {
            if (IsOnline)
            {
                // Online mods are left to Install, which downloads them.
                return;
            }
            FileChecker.CreateDirectories(profile.Location + "\\mods\\");
            // An existing copy is kept, so a source jar with the same file name is not copied
            // again.
            if (!File.Exists(profile.Location + "\\mods\\" + Path.GetFileName(this.Location)))
            {
                File.Copy(Location, profile.Location + "\\mods\\" + Path.GetFileName(this.Location));
            }
        }

        internal async Task Install(IProgress<InstallProgress> progress, ProfileData profile, CancellationToken cancellationToken)
        {
            if (IsOnline)
            {
                // Filename is joined into paths below. A name that is empty, has invalid file-name
                // characters, or is . or .. is refused before any file is touched.
                if (!IsPlainFileName(this.Filename))
                {
                    throw new InstallException(lang.Translate.GetTranslation("messagebox.cannotdownload", this.Filename), null);
                }
                FileChecker.CreateDirectories(profile.Location + "\\mods\\");
                // Steps run in order: an existing copy in the profile ends the install, then the
                // cache is tried, and only after that is the file downloaded into the cache and
                // copied.
                if(File.Exists(profile.Location + "\\mods\\" + this.Filename))
                {
                    return;
                }
                if (File.Exists(MCPaths.getLibraryCache() + "\\mods\\" + Filename))
                {
                    File.Copy(MCPaths.getLibraryCache() + "\\mods\\" + Filename, profile.Location + "\\mods\\" + Filename);
                    return;
                }
                try
                {
                    DownloadFile download = new DownloadFile(this.DownloadURL, MCPaths.getLibraryCache() + "\\mods\\" + Filename, progress);
                    await download.RunAsync(cancellationToken);
                }
                catch (Exception e)
                {
                    // Any exception from the download is rethrown as InstallException, with the
                    // original exception as its inner exception.
                    throw new InstallException(lang.Translate.GetTranslation("messagebox.cannotdownload", this.Filename), e);
                }
                // If the cache still lacks the file after the download, the install fails with
                // InstallException.
                if (File.Exists(MCPaths.getLibraryCache() + "\\mods\\" + Filename))
                {
                    File.Copy(MCPaths.getLibraryCache() + "\\mods\\" + Filename, profile.Location + "\\mods\\" + Filename);
                    return;
                }
                throw new InstallException(lang.Translate.GetTranslation("messagebox.cannotdownload", this.Filename), null);
            }
            else
            {
                FileChecker.CreateDirectories(profile.Location + "\\mods\\");
                if (!File.Exists(profile.Location + "\\mods\\" + Path.GetFileName(this.Location)))
                {
                    File.Copy(Location, profile.Location + "\\mods\\" + Path.GetFileName(Location));
                }
            }
        }

        private static bool IsPlainFileName(string fileName)
        {
            // Path.GetInvalidFileNameChars includes the directory separators, so a name that
            // passes stays a direct child of the mods folder.
            return !string.IsNullOrEmpty(fileName)
                && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && fileName != "."
                && fileName != "..";
        }

        public override bool Equals(object obj)
        {
            ModData mod = obj as ModData;
            if (mod != null)
            {
                // Two mods are equal when Name and Version match, so an online mod compares by its
                // Title.
                return this.Name == mod.Name && this.Version == mod.Version;
            }
            return false;
        }
    }
}
