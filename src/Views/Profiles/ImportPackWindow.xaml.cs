/*
 * Lets the user pick a pack zip, checks which of its required mods are already in the library
 * cache, and takes dropped files for the missing ones. Install builds a ProfileViewModel from the
 * setup's name, versions and mods, then adds it, selects it and saves the list. Only after that
 * does it unpack extras, servers and resource packs for the committed model.
 */
using System.IO;
using System.Windows;
using Microsoft.Win32;
using RenroLor.Models.Profiles;
using RenroLor.ViewModels;

namespace RenroLor.Views.Profiles
{
    /// <summary>
    /// Imports a pack: its setup.json names the versions and the mods it needs. Once every mod is
    /// there, Install makes a profile for the pack; the caller installs it.
    /// </summary>
    public partial class ImportPackWindow : BaseWindow
    {
        private readonly ServerSetupViewModel viewModel = new ServerSetupViewModel();

        public ImportPackWindow()
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void btnChoose_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog() { Filter = "Packs (*.zip)|*.zip" };
            // A cancelled dialog, or a zip whose setup could not be extracted, leaves the window
            // as it was.
            if (dialog.ShowDialog(this) != true || !viewModel.ExtractSetup(dialog.FileName))
                return;
            // Each mod checks again whether its file is present, and then readiness is recomputed
            // from all of them.
            foreach (var mod in viewModel.Mods)
                mod.RefreshInstalled();
            viewModel.RefreshReadyToInstall();
        }

        private void Mod_Drop(object sender, DragEventArgs e)
        {
            var mod = (ModRequirementViewModel)((FrameworkElement)sender).DataContext;
            var files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files == null || files.Length == 0)
                return;
            // Only the first dropped file is used. It is copied under the mod's expected name,
            // e.g. FileName "a.jar" becomes <data>\libraries\mods\a.jar, and any earlier copy is
            // replaced.
            string target = MCPaths.getLibraryCache() + "\\mods\\" + mod.FileName;
            FileChecker.CreateDirectories(target);
            File.Copy(files[0], target, true);
            mod.RefreshInstalled();
            viewModel.RefreshReadyToInstall();
        }

        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            var profile = new ProfileViewModel()
            {
                Name = viewModel.Name,
                VelroraVersion = viewModel.VelroraVersion,
                ForgeVersion = viewModel.ForgeVersion
            };
            foreach (var mod in viewModel.Mods)
                profile.Mods.Add(new ModData(MCPaths.getLibraryCache() + "\\mods\\" + mod.FileName));
            // The committed model is taken before the profile joins the list, and the three steps
            // below work on it.
            var data = profile.ToModel();
            ApplicationViewModel.Current.Profiles.Add(profile);
            ApplicationViewModel.Current.SelectedProfile = profile;
            ApplicationViewModel.Current.Save();

            viewModel.ExtractExtras(data);
            viewModel.InstallServers(data);
            viewModel.InstallResourcePacks(data);
            // true makes MainWindow.btnImportPack_Click install the new profile.
            DialogResult = true;
        }
    }
}
