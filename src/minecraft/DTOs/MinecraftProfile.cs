/*
 * Holds one game profile as returned in auth replies: id, name and legacy flag.
 */
using System;

namespace RenroLor.minecraft.DTOs
{
    public class MinecraftProfile
    {
        public String Id { get; set; }
        public String Name { get; set; }
        public bool Legacy { get; set; }
    }
}
