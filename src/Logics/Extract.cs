using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using SharpCompress.Compressors.Xz;

namespace RenroLor.Logics
{
    /// <summary>
    /// Turns a downloaded library.jar.pack.xz into library.jar beside it.
    /// </summary>
    public class Extract
    {
        /// <summary>
        /// The XZ data ends with the checksums of the jar: their bytes, their length as a 4-byte
        /// little-endian number, then "SIGN". What comes before them is pack200 data, which the
        /// Java runtime's unpack200 turns into the jar.
        /// </summary>
        public async Task UnpackLibraryAsync(string path)
        {
            byte[] data;
            using (var xz = new XZStream(File.OpenRead(path)))
            using (var memory = new MemoryStream())
            {
                await xz.CopyToAsync(memory);
                data = memory.ToArray();
            }
            if (data.Length < 8 || Encoding.ASCII.GetString(data, data.Length - 4, 4) != "SIGN")
                throw new InvalidDataException("Unpacked library has no signature: " + path);
            int checksumLength = BitConverter.ToInt32(data, data.Length - 8);
            string pack = path.Replace(".xz", "");
            using (var output = File.Create(pack))
                await output.WriteAsync(data, 0, data.Length - 8 - checksumLength);

            string jar = pack.Replace(".pack", "");
            if (File.Exists(jar))
                File.Delete(jar);
            await Task.Run(() => Unpack200(pack, jar));
            File.Delete(pack);
        }

        private static void Unpack200(string pack, string jar)
        {
            using (var process = Process.Start(new ProcessStartInfo
            {
                FileName = Path.GetDirectoryName(MainWindow.Instance.JavaPath) + "\\unpack200.exe",
                Arguments = "\"" + pack + "\" \"" + jar + "\"",
                CreateNoWindow = true,
                UseShellExecute = false
            }))
            {
                process.WaitForExit();
                if (process.ExitCode != 0 || !File.Exists(jar))
                    throw new InvalidDataException("unpack200 failed on " + pack);
            }
        }
    }
}
