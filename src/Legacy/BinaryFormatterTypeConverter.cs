/*
 * Maps type names in old binary-serialized launcher data onto the classes in RenroLor.Legacy, so
 * data written under the RenroLor.launcher and RenroLor.minecraft namespaces still loads.
 * BindToType tries exact full names first. Other names go through the replacements table, which
 * rewrites an old assembly-qualified name nested inside a larger name, such as a generic argument.
 * A name matched by neither route throws NotImplementedException.
 */
using RenroLor.Legacy;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;

namespace RenroLor.Legacy {
	public class BinaryFormatterTypeConverter : SerializationBinder {
        /// <summary>
        /// Keys are old assembly-qualified names as they appear nested inside other type names, and
        /// values are the types that replace them. Only these seven types can be rewritten in
        /// nested form.
        /// </summary>
        private Dictionary<string, Type> replacements = new Dictionary<string, Type>() {
            { "RenroLor.launcher.profile.Profile, RenroLor, Version=1.0.0.0, Culture=neutral, PublicKeyToken=412fb53cd4280435", typeof(Profile) },
            { "RenroLor.launcher.profile.Mod, RenroLor, Version=1.0.0.0, Culture=neutral, PublicKeyToken=412fb53cd4280435", typeof(Mod) },
            { "RenroLor.launcher.forgeInstalls.ForgeInstall, RenroLor, Version=1.0.0.0, Culture=neutral, PublicKeyToken=412fb53cd4280435", typeof(ForgeInstall) },
            { "RenroLor.launcher.velroraInstalls.VelroraInstall, RenroLor, Version=1.0.0.0, Culture=neutral, PublicKeyToken=412fb53cd4280435", typeof(VelroraInstall) },
            { "RenroLor.minecraft.users.User, RenroLor, Version=1.0.0.0, Culture=neutral, PublicKeyToken=412fb53cd4280435", typeof(User) },
            { "RenroLor.minecraft.users.UserProfile, RenroLor, Version=1.0.0.0, Culture=neutral, PublicKeyToken=412fb53cd4280435", typeof(UserProfile) },
            { "RenroLor.minecraft.users.UserManager, RenroLor, Version=1.0.0.0, Culture=neutral, PublicKeyToken=412fb53cd4280435", typeof(UserManager) }
        };

		public override Type BindToType(string assemblyName, string typeName) {
			// Exact matches ignore assemblyName and return the type from the current code.
			switch(typeName)
            {
                case "RenroLor.launcher.profile.Profile":
                    return typeof(Profile);

                case "RenroLor.launcher.profile.ProfileManager":
                    return typeof(ProfileManager);

                case "RenroLor.launcher.profile.Mod":
                    return typeof(Mod);

                case "RenroLor.launcher.forgeInstalls.ForgeInstall":
                    return typeof(ForgeInstall);

                case "RenroLor.launcher.forgeInstalls.ForgeInstallManager":
                    return typeof(ForgeInstallManager);

                case "RenroLor.launcher.velroraInstalls.VelroraInstall":
                    return typeof(VelroraInstall);

                case "RenroLor.launcher.velroraInstalls.VelroraInstallManager":
                    return typeof(VelroraInstallManager);

                case "RenroLor.launcher.settings.LauncherSettings":
                    return typeof(LauncherSettings);

                case "RenroLor.minecraft.users.User":
                    return typeof(User);

                case "RenroLor.minecraft.users.UserProfile":
                    return typeof(UserProfile);

                case "RenroLor.minecraft.users.UserManager":
                    return typeof(UserManager);

                case "System.Windows.WindowState":
                    return typeof(WindowState);

                case "System.Collections.Generic.List`1[[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]":
                    return typeof(List<string>);

                case "System.Guid":
                    return typeof(Guid);

                default:
                    // Example: an ObservableCollection`1 name whose argument is the old Mod name
                    // contains that key. The key is swapped for typeof(Mod).AssemblyQualifiedName,
                    // and the rebuilt name is resolved with the recorded assembly appended after a
                    // comma. The scan returns at the first key found.
                    foreach (KeyValuePair<string, Type> oldName in replacements)
                    {
                        if (typeName.Contains(oldName.Key))
                        {
                            typeName = typeName.Replace(oldName.Key, oldName.Value.AssemblyQualifiedName);
                            return Type.GetType(typeName + "," + assemblyName);
                        }
                        // The same key with PublicKeyToken=null matches names whose assembly was
                        // recorded without a strong name.
                        if (typeName.Contains(oldName.Key.Replace("412fb53cd4280435","null")))
                        {
                            typeName = typeName.Replace(oldName.Key.Replace("412fb53cd4280435", "null"), oldName.Value.AssemblyQualifiedName);
                            return Type.GetType(typeName + "," + assemblyName);
                        }
                    }
                    throw new NotImplementedException(typeName + " is not supported!");
            }
		}
	}
}
