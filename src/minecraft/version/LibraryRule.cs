/*
 * One install rule: an action string and an optional OS condition, both read by
 * Library.ShouldInstall.
 */
using System;

namespace RenroLor.minecraft.version
{
    public class LibraryRule
    {
        public string Action;
        public OSAction OS;
    }
}
