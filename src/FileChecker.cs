using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using RenroLor.Models;

namespace RenroLor
{
    public static class FileChecker
    {
        /// <summary>
        /// Creates the folder part of a file path. A path that ends in a separator is a folder
        /// itself, so "C:\a\b\" creates b and "C:\a\b" creates only a.
        /// </summary>
        public static void CreateDirectories(string path)
        {
            string directory = path.EndsWith("\\") || path.EndsWith("/") ? path : Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
        }

        /// <summary>
        /// True when the file exists and its MD5 is md5, in any case. A null md5 never matches.
        /// </summary>
        public static bool MD5Equals(string md5, string file, IProgress<InstallProgress> progress)
        {
            if (md5 == null || !File.Exists(file))
                return false;
            using (var hash = MD5.Create())
                return string.Equals(Hash(hash, file, progress), md5, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the jar exists and its SHA-1 is one of checksums.
        /// </summary>
        public static bool ValidateJar(string jar, List<string> checksums, IProgress<InstallProgress> progress)
        {
            if (!File.Exists(jar))
                return false;
            using (var hash = SHA1.Create())
            {
                string sha1 = Hash(hash, jar, progress);
                return checksums.Any(c => string.Equals(c, sha1, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// The server's ETag without its quotes: the download servers give the file's MD5 there.
        /// Null when the server cannot be asked or sends none.
        /// </summary>
        public static string getETag(string url)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                request.Proxy = null;
                using (var response = request.GetResponse())
                {
                    string etag = response.Headers[HttpResponseHeader.ETag];
                    return etag == null ? null : etag.Trim('"');
                }
            }
            catch (WebException)
            {
                return null;
            }
        }

        /// <summary>
        /// A Forge installer is a zip that holds install_profile.json.
        /// </summary>
        public static bool IsForgeInstallerJar(string path)
        {
            try
            {
                using (var zip = ZipFile.OpenRead(path))
                    return zip.GetEntry("install_profile.json") != null;
            }
            catch (InvalidDataException)
            {
                return false;
            }
        }

        private static string Hash(HashAlgorithm algorithm, string file, IProgress<InstallProgress> progress)
        {
            if (progress != null)
                progress.Report(new InstallProgress(lang.Translate.GetTranslation("install.checkfile", Path.GetFileName(file)), 0));
            using (var stream = File.OpenRead(file))
                return BitConverter.ToString(algorithm.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
        }
    }
}
