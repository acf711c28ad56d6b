/*
 * Exposes one mod requirement to the UI. File name, bundling and download link come from the
 * wrapped data. The installed flag is held here and is set by RefreshInstalled, which checks for
 * the file in the mods folder of the library cache. Changing that flag raises change notices for
 * the derived display properties, so bindings to the drop area and status text update together.
 */
using RenroLor.Models.ServerSetup;
using System.Runtime.CompilerServices;

namespace RenroLor.ViewModels
{
    public class ModRequirementViewModel : ViewModelBase
    {
        ModRequirementData data;

        public string FileName { get { return data.FileName; } }
        public bool Bundled { get { return data.Bundled; } }
        public string DownloadURL { get { return data.DownloadURL; } }

        bool installed;
        public bool Installed 
        {
            get { return installed; }
            set
            {
                if (installed != value)
                {
                    installed = value;
                    OnPropertyChanged();
                    // ShowDrop, ShowText and InstallText all read Installed, so they are notified
                    // by name here; without these calls, bound controls would keep stale values.
                    OnPropertyChanged("ShowDrop");
                    OnPropertyChanged("ShowText");
                    OnPropertyChanged("InstallText");
                }
            }
        }

        public string DropText { get { return "Drag and drop " + data.FileName + " here!"; } }

        /// <summary>
        /// The drop area shows only when the mod is neither bundled nor installed; ShowText is
        /// always its exact negation.
        /// </summary>
        public bool ShowDrop { get { return !data.Bundled && !Installed; } }
        public bool ShowText { get { return data.Bundled || Installed; } }
        public string InstallText 
        { 
            get 
            {
                if (Installed)
                {
                    return "Installed!";
                }
                else if (data.Bundled)
                {
                    return "Bundled";
                }
                return "";
            } 
        }

        public ModRequirementViewModel(ModRequirementData data)
		{
            this.data = data;
        }

        public void RefreshInstalled()
        {
            Installed = System.IO.File.Exists(MCPaths.getLibraryCache() + "\\mods\\" + data.FileName);
        }
    }
}
