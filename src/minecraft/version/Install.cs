/*
 * Holds install settings as strings, such as profile name, target, paths and version; it contains
 * no logic of its own.
 */
namespace RenroLor.minecraft.version
{
    public class Install
    {
        public string ProfileName { get; set; }
        public string Target { get; set; }
        public string Path { get; set; }
        public string Version { get; set; }
        public string FilePath { get; set; }
        public string Welcome { get; set; }
        public string Minecraft { get; set; }
        public string MirrorList { get; set; }
        public string logo { get; set; }
    }
}
