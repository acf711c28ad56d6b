/*
 * A path is refused when it starts with any prefix in Exclude, and accepted otherwise; a null
 * Exclude list throws.
 */
using System;
using System.Collections.Generic;

namespace RenroLor.minecraft.version
{
    public class ExtractRules
    {
        public List<string> Exclude { get; set; }

        public bool ShouldExtract(String path)
        {
            foreach (String exclude in Exclude)
            {
                if (path.StartsWith(exclude))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
