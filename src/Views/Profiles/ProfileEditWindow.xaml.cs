/*
 * Edit dialog for a new or existing profile, bound directly to its ProfileViewModel. The side-mod
 * list follows the chosen Velrora version, and each added or removed mod requests a reinstall.
 * Save checks the name, commits with ToModel, adds and selects a new profile, and saves the list.
 * Closing without Save calls CancelChanges so the view model drops its edits.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using RenroLor.Models.Profiles;
using RenroLor.ViewModels;

namespace RenroLor.Views.Profiles
{
    /// <summary>
    /// Edits a profile; Save commits it and saves the profile list, anything else drops the edits.
    /// </summary>
    public partial class ProfileEditWindow : BaseWindow
    {
        private readonly ProfileViewModel profile;

        public ProfileEditWindow(ProfileViewModel profile)
        {
            InitializeComponent();
            this.profile = profile;
            profile.LoadVelroraInstalls();
            DataContext = profile;
            lstSideMods.ItemsSource = profile.AvailableSideMods;
        }

        private void cmbVelrora_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Read again whenever the Velrora choice changes; otherwise the list would keep the
            // previous version's side mods.
            lstSideMods.ItemsSource = profile.AvailableSideMods;
        }

        private void btnAddMod_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog() { Filter = "Mods (*.jar)|*.jar", Multiselect = true };
            if (dialog.ShowDialog(this) != true)
                return;
            foreach (var file in dialog.FileNames)
                AddMod(new ModData(file));
        }

        private void btnAddSideMod_Click(object sender, RoutedEventArgs e)
        {
            if (lstSideMods.SelectedItem is ModData mod)
                AddMod(mod);
        }

        private void btnRemoveMod_Click(object sender, RoutedEventArgs e)
        {
            if (lstMods.SelectedItem is ModData mod)
            {
                profile.Mods.Remove(mod);
                // Removing a mod also asks for a reinstall.
                profile.RequestRefreshInstallation();
            }
        }

        /// <summary>
        /// Mods are copied into the profile by its install, so a changed list needs one.
        /// </summary>
        private void AddMod(ModData mod)
        {
            // Keeps a mod from being listed twice, e.g. when a jar already in the profile is
            // picked again.
            if (profile.ContainsMod(mod))
                return;
            profile.Mods.Add(mod);
            profile.RequestRefreshInstallation();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The name becomes the profile's folder, which an empty name would make the data folder.
            if (string.IsNullOrWhiteSpace(profile.Name))
            {
                MessageBox.Show(this, "Enter a name for the profile.", "Profile", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // A forced reinstall becomes a reinstall request here, before ToModel commits the
            // profile.
            if (profile.ForcedReinstall)
                profile.RequestRefreshInstallation();
            // IsNew is taken before ToModel runs; only a new profile is added to the list and
            // selected.
            bool isNew = profile.IsNew;
            profile.ToModel();
            if (isNew)
            {
                ApplicationViewModel.Current.Profiles.Add(profile);
                ApplicationViewModel.Current.SelectedProfile = profile;
            }
            ApplicationViewModel.Current.Save();
            DialogResult = true;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Any close other than Save, including the close box, rolls the view model back, so an
            // existing profile keeps its old values.
            if (DialogResult != true)
                profile.CancelChanges();
            base.OnClosing(e);
        }
    }
}
