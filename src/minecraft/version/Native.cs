/*
 * Holds one string per operating system; nothing here reads or checks them.
 */
namespace RenroLor.minecraft.version
{
    public class Native
    {
        public string Linux { get; set; }
        public string Windows { get; set; }
        public string OSX { get; set; }
    }
}
