/*
 * Declares a type in the version namespace that has no members.
 */
namespace RenroLor.minecraft.version
{
    class Exclude
    {
    }
}
