/*
 * Groups a version description, install settings, a mirror list and one chosen mirror, which
 * Library reads when it builds download URLs.
 */
using System.Collections.Generic;

namespace RenroLor.minecraft.version
{
    public class ForgeVersion
    {
        public VersionInfo VersionInfo { get; set; }
        public Install Install { get; set; }
        public List<Mirror> Mirrors;
        public Mirror Mirror { get; set; }

    }
}
