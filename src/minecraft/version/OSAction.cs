/*
 * OS condition of a library rule; ShouldInstall compares Name against "windows".
 */
namespace RenroLor.minecraft.version
{
    public class OSAction
    {
        public string Name;
    }
}
