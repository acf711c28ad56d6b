/*
 * Test fixture that clears /tmp/renrolor-tests and writes an account plus the Velrora index,
 * version, Forge and side-mod lists under Root. It then starts StandInServer.Server over Root on a
 * local port and has VelroraServer load its lists. Tests add served files with Put and build zip
 * archives with Zip, and Dispose stops the server. Through StandInCollection, xUnit makes one
 * instance for every class in the StandIn collection.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using RenroLor.Logics.Managers;
using Xunit;

namespace RenroLor.Tests
{
    /// <summary>
    /// Starts the stand-in server at the address that App.config gives the launcher, with the
    /// Velrora server's lists and an account, and empties the launcher's data folder first.
    /// </summary>
    public class StandIn : IDisposable
    {
        public const string Folder = "/tmp/renrolor-tests";
        /// <summary>
        /// The server serves the files under Root, and paths given to Put are relative to it.
        /// </summary>
        public static readonly string Root = Path.Combine(Folder, "server");

        private readonly StandInServer.Server server;

        public StandIn()
        {
            // Drops whatever an earlier run left, so each run starts from an empty folder.
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
            Put("accounts.json", "[{\"username\":\"steve@example.com\",\"password\":\"secret\",\"id\":\"4566e69fc90748ee8d71d7ba5aa00d20\",\"name\":\"Steve\"}]");
            Put("velrora/index.json", "[{\"Type\":\"versions\",\"URL\":\"lists/versions.json\"},{\"Type\":\"forge\",\"URL\":\"lists/forge.json\"},{\"Type\":\"sidemods\",\"URL\":\"lists/sidemods.json\"}]");
            Put("velrora/lists/versions.json", "[{\"Velrora\":\"5.0.0\",\"Filename\":\"Velrora-5.0.0.jar\",\"Minecraft\":\"1.7.10\",\"Forge\":\"10.13.4.1614\"}]");
            Put("velrora/lists/forge.json", "[{\"Filename\":\"forge-installer.jar\",\"Minecraft\":\"1.7.10\",\"Forge\":\"10.13.4.1558-1.7.10\"}]");
            // Map covers 4.0.0 to 5.9.9 and Old covers 1.0.0 to 3.0.0, so the version tests expect
            // Map for 5.0.0, Old for 3.0.0 and nothing for 3.5.0.
            Put("velrora/lists/sidemods.json", "[{\"Title\":\"Map\",\"Filename\":\"map.jar\",\"Min_version\":\"4.0.0\",\"Max_version\":\"5.9.9\"},{\"Title\":\"Old\",\"Filename\":\"old.jar\",\"Min_version\":\"1.0.0\",\"Max_version\":\"3.0.0\"}]");
            server = new StandInServer.Server(Root, "http://127.0.0.1:48123/");
            server.Start();
            // Loaded last, once the lists are on disk and the server is listening, so the fetch
            // finds them.
            VelroraServer.Load();
        }

        public static string Put(string path, string text)
        {
            return Put(path, Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Creates missing folders and overwrites an existing file, so a test can change served
        /// content between runs.
        /// </summary>
        public static string Put(string path, byte[] bytes)
        {
            string file = Path.Combine(Root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, bytes);
            return file;
        }

        public static byte[] Zip(params string[] namesAndTexts)
        {
            using (var memory = new MemoryStream())
            {
                using (var zip = new ZipArchive(memory, ZipArchiveMode.Create))
                {
                    // The arguments are read in pairs: an entry name followed by its text.
                    for (int i = 0; i < namesAndTexts.Length; i += 2)
                    {
                        using (var writer = new StreamWriter(zip.CreateEntry(namesAndTexts[i]).Open()))
                            writer.Write(namesAndTexts[i + 1]);
                    }
                }
                // ToArray is called after the archive is disposed, because ZipArchive writes its
                // central directory only on disposal, and a MemoryStream still gives its bytes
                // after it is closed.
                return memory.ToArray();
            }
        }

        public void Dispose()
        {
            server.Stop();
        }
    }

    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandIn>
    {
    }
}
