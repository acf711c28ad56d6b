/*
 * Installs a game version into a target folder by fetching its asset index and hashed asset
 * objects, its libraries (unpacking .pack.xz ones and extracting Windows native jars), and its
 * client jar. Each installer derives from InstallBase, which holds the target folder and a retry
 * limit, and exposes one async Run that takes a force flag, an optional progress sink and a
 * cancellation token. Every fetch goes through DownloadFile, whose web client skips HTTP caches
 * and decompresses gzip or deflate. Assets and libraries already present under the roaming AppData
 * .minecraft folder are copied instead of downloaded. In those two steps a second failure deletes
 * the partial file and throws InstallException.
 */
namespace RenroLor.Logics
{
    using Models;
    using lang;
    using minecraft;
    using minecraft.version;
    using Newtonsoft.Json.Linq;
    using System;
    using System.IO;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Reads the index named by the version, then places each object it lists at
    /// assets\objects\&lt;first two hash characters&gt;\&lt;hash&gt;, skipping any file whose
    /// length already matches the index.
    /// </summary>
    public class InstallAssets : InstallBase
    {
        /// <summary>
        /// Its VersionInfo.Assets selects which index file is fetched.
        /// </summary>
        private ForgeVersion version;

        public InstallAssets(ForgeVersion version, string location)
            : base(location)
        {
            this.version = version;
        }

        //Set Default to Legacy if their version does not have Assets type.
        public override async Task Run(bool forceReinstall, IProgress<InstallProgress> progress, CancellationToken ct)
        {
            string indexId = version.VersionInfo.Assets;
            // An empty string is treated the same as null.
            if (indexId == null || indexId == "")
                indexId = "legacy";
            //Write assets index file.
            string jsonOutput = location + "\\assets\\indexes\\" + indexId + ".json";
            string assetsUrl = MojangConstants.getAssetsIndex(indexId);
            // An index already on disk is reused unless forceReinstall is set; if it is not valid
            // JSON, the failure comes later, at parsing.
            if (forceReinstall || !File.Exists(jsonOutput))
            {
                int retryCount = 0;
                // With MaxRetryCount at 2 there are at most two attempts: the first failure only
                // raises retryCount, and the second deletes any partial index and throws.
                while (retryCount < MaxRetryCount)
                {
                    try
                    {
                        DownloadFile dl = new DownloadFile(assetsUrl, jsonOutput, progress);
                        await dl.RunAsync(ct);
                        break;
                    }
                    catch (Exception ex)
                    {
                        retryCount++;
                        if (retryCount >= MaxRetryCount)
                        {
                            if (File.Exists(jsonOutput))
                                File.Delete(jsonOutput);
                            throw new InstallException(Translate.GetTranslation("messagebox.cannotdownload", "asset indexes"), ex);
                        }
                    }
                }
            }
            // Checked before parsing so a cancel stops the run even when the index was not
            // downloaded.
            ct.ThrowIfCancellationRequested();
            //Read assets index.
            dynamic assetsIndex = null;
            // FileShare.ReadWrite lets the index be opened even while another handle holds it for
            // writing.
            using (FileStream indexStream = new FileStream(jsonOutput, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader indexReader = new StreamReader(indexStream))
                {
                    // Parsed as dynamic so objects, hash and size are read by name.
                    assetsIndex = JToken.Parse(indexReader.ReadToEnd());
                }
            }
            if (assetsIndex == null)
                throw new Exception(Translate.GetTranslation("messagebox.assetsindexerror"));
            dynamic assetsObject = assetsIndex.objects;
            if (assetsObject == null)
                throw new Exception(Translate.GetTranslation("messagebox.assetsindexerror"));

            int count = 0;
            // The cast is only for the count used in percentages; an objects value that is not a
            // JSON object throws InvalidCastException here.
            JObject dict = (JObject)assetsObject;
            int total = dict.Count;
            // Iterating a JObject yields JProperty entries: Name is the asset path and Value holds
            // hash and size.
            foreach (dynamic obj in assetsObject)
            {
                ct.ThrowIfCancellationRequested();

                //Download assets.
                dynamic res = obj.Value;
                string hash = res.hash;
                long size = res.size;
                string url = MojangConstants.getResourceUrl(hash);
                // A hash starting "3f" lands in objects\3f\<hash>; a hash shorter than two
                // characters makes Substring throw.
                string fileLoc = location + "\\assets\\objects\\" + hash.Substring(0, 2) + "\\" + hash;
                string dlName = (string)obj.Name;
                // Keeps only the text after the last slash, so "sounds/ambient/cave1.ogg" becomes
                // "cave1.ogg"; with no slash LastIndexOf gives -1 and the whole name stays.
                dlName = dlName.Substring(dlName.LastIndexOf("/") + 1);

                //Check file existance.
                bool needsDownload = true;
                if (File.Exists(fileLoc))
                    needsDownload = new FileInfo(fileLoc).Length != size; //still download if the local file size is not same originally intended. (usually happens when corrupted / file transfer is halted)
                //Check if their installation of minecraft exists so we copy instead.
                bool mcInstalled = Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\.minecraft");
                // Has a trailing backslash so the same two-character folder and hash can be
                // appended, mirroring the local layout.
                string mcAssets = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\.minecraft\\assets\\objects\\";
                if (needsDownload)
                {
                    int retryCount = 0;
                    while (retryCount < MaxRetryCount)
                    {
                        try
                        {
                            // A copy from the local .minecraft folder takes priority and is not
                            // size-checked; only the download path verifies the length.
                            if (mcInstalled && File.Exists(mcAssets + hash.Substring(0, 2) + "\\" + hash))
                            {
                                FileChecker.CreateDirectories(fileLoc);
                                File.Copy(mcAssets + hash.Substring(0, 2) + "\\" + hash, fileLoc, true);
                            }
                            else
                            {
                                // This overload turns on the size check and labels progress with
                                // dlName instead of a name taken from the URL.
                                DownloadFile dl = new DownloadFile(url, fileLoc, size, dlName, progress);
                                await dl.RunAsync(ct);
                            }
                            break;
                        }
                        catch (Exception exception)
                        {
                            retryCount++;
                            if (retryCount >= MaxRetryCount)
                            {
                                if (File.Exists(fileLoc))
                                    File.Delete(fileLoc);
                                throw new InstallException(Translate.GetTranslation("messagebox.assetsdlerror", dlName), exception);
                            }
                        }
                    }
                }
                
                // count++ is post-increment, so with total 4 the reports are 0, 25, 50 and 75, and
                // 100 is never reported here; an empty objects list skips the loop and never
                // divides by zero.
                if (progress != null)
                    progress.Report(new InstallProgress(Translate.GetTranslation("install.assets"), (int)((float)count++ / total * 100f), true));
            } //assets for each

        } //run
    }

    /// <summary>
    /// Common base of the installers: keeps the target folder and the retry limit, and leaves the
    /// work to Run.
    /// </summary>
    public abstract class InstallBase
    {
        /// <summary>
        /// Two attempts per file in the asset and library steps; the client jar step tries once.
        /// </summary>
        protected const int MaxRetryCount = 2;
        /// <summary>
        /// Root of the install; paths are built by appending backslash-led segments such as
        /// "\\bin\\natives".
        /// </summary>
        protected string location;

        public abstract Task Run(bool forceReinstall, IProgress<InstallProgress> progress, CancellationToken ct);

        public InstallBase(string location)
        {
            this.location = location;
        }
    }



    /// <summary>
    /// Fetches every library of the combined version info that applies to this OS, unpacks .pack.xz
    /// ones and extracts Windows native jars into bin\natives.
    /// </summary>
    class InstallLibraries : InstallBase
    {
        private ForgeVersion version;
        /// <summary>
        /// Merged with the version's own VersionInfo at the start of Run; the merge rules belong to
        /// CombineWith.
        /// </summary>
        private VersionInfo info;

        public InstallLibraries(ForgeVersion version, VersionInfo info, string location)
            : base(location)
        {
            this.version = version;
            this.info = info;
        }

        
        public async override Task Run(bool forceReinstall, IProgress<InstallProgress> progress, CancellationToken ct)
        {
            // The whole natives folder is removed next, so native jars are extracted again on
            // every run even when their cached jars are valid.
            ct.ThrowIfCancellationRequested();
            //Remove previous natives directory if exists.
            if (Directory.Exists(location + "\\bin\\natives"))
                Directory.Delete(location + "\\bin\\natives", true);
            //Install libraries.
            int count = 0;

            VersionInfo combined = info.CombineWith(version.VersionInfo);

            //Check if their installation of minecraft exists so we copy instead.
            bool mcInstalled = Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\.minecraft");
            string mcLibs = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\.minecraft\\libraries\\";

            foreach (Library library in combined.Libraries)
            {
                // Libraries we need to download are ones without URL or with clientreq
                if (library.Url != null && !library.Clientreq) continue;
                // Only install libs for current OS
                if (!library.ShouldInstall()) continue;
                // create artifact
                Artifact artifact = new Artifact(library.Name);
                // The limit of 3 keeps any further colons inside the version part. A name with
                // fewer than two colons makes nameParts[2] throw IndexOutOfRangeException.
                string[] nameParts = library.Name.Split(new char[] { ':' }, 3);            
                // "group:artifact:1.0" gives "artifact-1.0.jar"; this name is only used in the
                // extraction error message.
                string libraryName = nameParts[1] + "-" + nameParts[2] + ".jar";
                string natives = null;
                string extractDirectory = null;
                if (library.Natives != null)
                {

                    // Only the Windows classifier is looked at; when it is null, the library is
                    // handled as a plain jar and nothing is extracted.
                    natives = library.Natives.Windows;
                    if (natives != null)
                        extractDirectory = location + "\\bin\\natives\\";
                }

                // Library url
                string path = library.GetArtifactPath(natives).Replace("${arch}", MojangConstants.Architecture);
                // Client-required libraries are fetched packed; the cache path inherits the suffix
                // and the plain jar appears after unpacking.
                if (library.Clientreq)
                    path += ".pack.xz";
                string url = library.GetDownloadUrl(path, version).Replace("${arch}", MojangConstants.Architecture);

                // Target cache final directory
                string cache = MCPaths.getLibraryCache() + "\\" + path;
                // Given a file path, as everywhere in this code, before anything is written there.
                FileChecker.CreateDirectories(cache);

                bool validCache = false;
                // Check library file
                if (!forceReinstall)
                {
                    // Packed libraries with checksums are judged by their unpacked jar; every
                    // other library compares the server's ETag with the MD5 of the cached file.
                    if (library.Clientreq && library.CheckSums != null)
                        validCache = FileChecker.ValidateJar(cache.Replace(".pack.xz",""), library.CheckSums, progress);
                    else
                        validCache = FileChecker.MD5Equals(FileChecker.getETag(url), cache, progress);
                }
                ct.ThrowIfCancellationRequested();
                // A packed library is fetched again when its unpacked jar is missing, even if it
                // passed validation.
                if (!validCache || (library.Clientreq && !File.Exists(cache.Replace(".pack.xz", ""))))
                {
                    //Check if their installation of minecraft exists so we copy instead.
                    int retryCount = 0;
                    while (retryCount < MaxRetryCount)
                    {
                        try
                        {
                            // For packed libraries path ends in .pack.xz, so a copy happens only
                            // when the packed file itself exists in the local .minecraft
                            // libraries.
                            if (mcInstalled && File.Exists(mcLibs+path))
                            {
                                FileChecker.CreateDirectories(cache);
                                File.Copy(mcLibs + path, cache, true);
                            }
                            else
                            {
                                DownloadFile dl = new DownloadFile(url, cache, progress);
                                await dl.RunAsync(ct);
                            }
                            break;
                        }
                        catch (Exception ex)
                        {
                            retryCount++;
                            if (retryCount >= MaxRetryCount)
                            {
                                if (File.Exists(cache))
                                    File.Delete(cache);
                                throw new InstallException(Translate.GetTranslation("messagebox.cannotdownload", library.Name), ex);
                            }
                        }
                    }
                    // Unpacking runs only after a fresh fetch; a cached packed library is left as
                    // it is.
                    if (library.Clientreq)
                    {
                        ct.ThrowIfCancellationRequested();
                        try
                        {
                            Extract unpack = new Extract();
                            await unpack.UnpackLibraryAsync(cache);
                        }
                        catch (Exception e)
                        {
                            // Reported as InvalidOperationException rather than InstallException,
                            // naming the jar and the unpacked path (cache without ".xz").
                            throw new InvalidOperationException(Translate.GetTranslation("messagebox.cannotextract", libraryName) + " (" + cache.Replace(".xz", "") + ")!\n" + e.Message, e);
                        }
                    }
                }

                //Extract jar if needed.
                if (extractDirectory != null)
                {
                    ct.ThrowIfCancellationRequested();
                    if (progress != null)
                        progress.Report(new InstallProgress(Translate.GetTranslation("install.extractjar", Path.GetFileName(cache)), 0));
                    // Natives are read from the cache, not from the local .minecraft folder.
                    using (System.IO.Compression.ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(cache))
                    {
                        FileChecker.CreateDirectories(extractDirectory);
                        // The full root is resolved once so each entry's resolved path can be
                        // compared against it.
                        string extractRoot = Path.GetFullPath(extractDirectory);
                        //Skip directory entries and MANIFEST.MF.
                        foreach (System.IO.Compression.ZipArchiveEntry entry in archive.Entries)
                            if (entry.Name != "" && entry.Name != "MANIFEST.MF")
                            {
                                string output = Path.GetFullPath(Path.Combine(extractDirectory, entry.FullName));
                                // An entry resolving outside the root, for example through "..",
                                // aborts the whole install; extractDirectory ends in a backslash,
                                // so the root does too and a sibling folder with the same prefix
                                // does not match.
                                if (!output.StartsWith(extractRoot, StringComparison.OrdinalIgnoreCase))
                                    throw new InvalidDataException("Archive entry is outside the target directory: " + entry.FullName);
                                FileChecker.CreateDirectories(output);
                                // Overwrites, so files from a jar extracted earlier are replaced.
                                System.IO.Compression.ZipFileExtensions.ExtractToFile(entry, output, true);
                            }
                    }
                    if (progress != null)
                        progress.Report(new InstallProgress(Translate.GetTranslation("install.extractjar", Path.GetFileName(cache)), 100));
                }

                // The divisor counts every combined library, but skipped ones never advance count,
                // so the percentage can stay well below 100.
                if (progress != null)
                    progress.Report(new InstallProgress(Translate.GetTranslation("install.libraries"), (int)((float)count++ / combined.Libraries.Count * 100f), true));

                extractDirectory = null;
            }
        }
    }

    class InstallMCJar : InstallBase
    {
        private ForgeVersion version;

        public InstallMCJar(ForgeVersion version, string location)
            : base(location)
        {
            this.version = version;
        }

        /// <summary>
        /// Downloads the jar for the part of VersionInfo.ID before the first hyphen, so
        /// "1.12.2-forge" fetches "1.12.2"; there is a single attempt and no copy from the local
        /// .minecraft folder.
        /// </summary>
        public async override Task Run(bool forceReinstall, IProgress<InstallProgress> progress, CancellationToken ct)
        {
            //Get jar and output.
            string url = MojangConstants.getVersionDownload(version.VersionInfo.ID.Split('-')[0]);
            string jar = location + "\\bin\\minecraft.jar";
            ct.ThrowIfCancellationRequested();
            bool validCache = false;
            //Validate local MC jar. If it does not match, re-install the jar.
            if (!forceReinstall)
                validCache = FileChecker.MD5Equals(FileChecker.getETag(url), jar, progress);
            // Also true when forceReinstall is set, since validation is then skipped.
            if (!validCache)
            {
                ct.ThrowIfCancellationRequested();
                try
                {
                    DownloadFile dl = new DownloadFile(url, jar, progress);
                    await dl.RunAsync(ct);
                }
                catch (Exception ex)
                {
                    // The partial jar is not deleted here, unlike the asset and library steps.
                    throw new InstallException(Translate.GetTranslation("messagebox.minecraftdownloadfailed"), ex);
                }
            }
        }
    }

    /// <summary>
    /// Downloads one URL to a file, creating its folders, forwarding percentages to the progress
    /// sink and optionally checking the final length.
    /// </summary>
    public class DownloadFile
    {
        private string url;
        private string destination;
        private bool checkSize = false;
        private long size = 0;
        private string dlName = null;
        private IProgress<InstallProgress> progress;
        /// <summary>
        /// Static and shared by all instances; each RunAsync replaces it, so Cancel reaches only
        /// the most recently started download.
        /// </summary>
        private static WebClient client;

        public DownloadFile(string url, string destination, IProgress<InstallProgress> progress)
        {
            this.url = url;
            this.destination = destination;
            this.progress = progress;
        }
        /// <summary>
        /// Turns on the length check after download; an exact match with size is required.
        /// </summary>
        public DownloadFile(string url, string destination, long size, IProgress<InstallProgress> progress)
            : this(url, destination, progress)
        {
            checkSize = true;
            this.size = size;
        }

        public DownloadFile(string url, string fileLoc, long size, string dlName, IProgress<InstallProgress> progress)
            : this(url, fileLoc, size, progress)
        {
            this.dlName = dlName;
        }

        /// <summary>
        /// Cancels through the shared client and does nothing before any download has started.
        /// </summary>
        public static void Cancel()
        {
            if (client != null)
                client.CancelAsync();
        }

        public async Task RunAsync(CancellationToken ct)
        {
            // Assigning the static field here is what lets Cancel reach this transfer while it
            // runs.
            using (client = new MyWebClient())
            {
                //Set up events.
                client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(progressChanged);
                //Clear proxies.
                client.Proxy = null;
                // Paired with AutomaticDecompression in MyWebClient, so the file saved is the
                // decompressed content.
                client.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip,deflate");
                //Create directories.
                FileChecker.CreateDirectories(destination);
                // The token is checked only before the transfer starts; once it runs, stopping it
                // goes through Cancel.
                ct.ThrowIfCancellationRequested();
                //Download!
                await client.DownloadFileTaskAsync(url, destination);
                //Check file size.
                if (checkSize)
                    if (new FileInfo(destination).Length != size)
                        throw new Exception(Translate.GetTranslation("messagebox.incorrectfilesize"));
            }
        }

        /// <summary>
        /// Raised by the web client; the label comes from getFileFromURL.
        /// </summary>
        private void progressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (progress != null)
                progress.Report(new InstallProgress(Translate.GetTranslation("install.download", getFileFromURL(url)), e.ProgressPercentage));
        }

        /// <summary>
        /// With no dlName, ".../lwjgl-2.9.jar" gives "lwjgl-2.9" and ".../foo.jar.pack.xz" first
        /// becomes "foo.pack.xz" and then "foo".
        /// </summary>
        private string getFileFromURL(string url)
        {
            if (dlName != null)
                return dlName;
            int indexOf = url.LastIndexOf("/");
            return url.Substring(indexOf + 1).Replace(".jar", "").Replace(".pack.xz", "");
        }
    }

    /// <summary>
    /// Web client whose requests skip local HTTP caches and decompress gzip or deflate responses.
    /// </summary>
    class MyWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            HttpWebRequest request = base.GetWebRequest(address) as HttpWebRequest;
            // Every request goes to the server rather than a local cache, so ETag and size checks
            // see current content.
            request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            return request;
        }
    }
}
