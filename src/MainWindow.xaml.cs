/*
 * The launcher's main window: it restores the window's saved placement, shows the current user and
 * the selected profile, and sends the Play/Install button either to an install or to starting the
 * game. InstallAsync creates installCancellation, which the Cancel button signals. SetBusy
 * disables the profile and launcher controls while that install runs. Logins go through
 * RefreshUserWindow via ShowLogin, and RefreshUser turns account-service failures into offline
 * mode or a new login. On closing, the placement goes back into App.Settings, and both the
 * settings and the profile list are saved.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using RenroLor.Classes;
using RenroLor.lang;
using RenroLor.Logics;
using RenroLor.Logics.Managers;
using RenroLor.minecraft;
using RenroLor.Models;
using RenroLor.ViewModels;
using RenroLor.Views;
using RenroLor.Views.Login;
using RenroLor.Views.Profiles;
using RenroLor.Views.Settings;

namespace RenroLor
{
    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// Replaced at the start of each install; btnCancel_Click signals whichever one is current.
        /// </summary>
        private CancellationTokenSource installCancellation;

        /// <summary>
        /// Set in the constructor, so it refers to the most recently created MainWindow.
        /// </summary>
        public static MainWindow Instance { get; private set; }

        public SoundHandler Soundhandler { get; private set; }

        public string JavaPath { get { return App.Settings.JavaLocation; } }

        public MainWindow()
        {
            Instance = this;
            InitializeComponent();
            LoadBanner(ImageHelper.GetBannerImage(AppDomain.CurrentDomain.BaseDirectory + "banner.png"));
            DataContext = ApplicationViewModel.Current;

            // These are the values OnClosing stored on the previous run.
            Top = App.Settings.WindowTop;
            Left = App.Settings.WindowLeft;
            Width = App.Settings.WindowWidth;
            Height = App.Settings.WindowHeight;
            WindowState = App.Settings.WindowState;

            var user = UserManager.Current.Data.CurrentUser;
            // Sound is on when nobody is logged in; otherwise it follows the user's saved SoundOn.
            // The handler is muted exactly when the box ends up unchecked.
            chkSound.IsChecked = user == null || user.SoundOn;
            Soundhandler = new SoundHandler() { Volume = App.Settings.Volume, Muted = chkSound.IsChecked != true };
            // Called once here even when muted; after this, chkSound_Click only toggles playback
            // when the box and IsPlaying disagree.
            Soundhandler.PlayOrPause();
            ShowUser();
            ShowProfile();
        }

        public void LoadBanner(ImageSource image)
        {
            imgBanner.Source = image;
        }

        /// <summary>
        /// Renews the saved user's token. When the account service refuses it, the user is asked
        /// to log in again; when the service can't be reached, the launcher goes on offline.
        /// </summary>
        public async void RefreshUser(Action<RefreshUserWindow.RefreshResult> callback)
        {
            // Stays Success unless a catch below changes it. A failed refresh followed by a
            // successful login in the dialog also keeps Success.
            var result = RefreshUserWindow.RefreshResult.Success;
            try
            {
                await UserManager.Current.RefreshAsync();
                ApplicationViewModel.Current.IsOffline = false;
            }
            catch (Authentication.HttpException e) when (e.IsNetworkError)
            {
                // An unreachable service is not a refusal, so the saved login is kept and the
                // launcher runs offline.
                ApplicationViewModel.Current.IsOffline = true;
                result = RefreshUserWindow.RefreshResult.Offline;
            }
            catch (Authentication.HttpException)
            {
                // Any other HttpException means the token was refused. The login dialog then
                // decides between Success and InvalidCredentials.
                if (!ShowLogin())
                    result = RefreshUserWindow.RefreshResult.InvalidCredentials;
            }
            // Runs on every path, so the " (offline)" suffix always matches IsOffline before the
            // callback hears the result.
            ShowUser();
            callback(result);
        }

        /// <summary>
        /// Installs the profile, showing the steps' progress until it ends or is cancelled.
        /// </summary>
        public async Task InstallAsync(ProfileViewModel profile)
        {
            // A fresh source for each install, so a cancel from an earlier install does not carry
            // over.
            installCancellation = new CancellationTokenSource();
            // A Progress created on the UI thread posts its reports back to that thread, so this
            // handler can set controls directly.
            var progress = new Progress<InstallProgress>(p =>
            {
                // A title message replaces the heading and any other message replaces the detail
                // line; either one moves the bar.
                if (p.IsTitle)
                    txtProgressTitle.Text = p.Message;
                else
                    txtProgressMessage.Text = p.Message;
                progressBar.Value = p.Value;
            });
            SetBusy(true);
            try
            {
                await profile.InstallAsync(progress, installCancellation.Token);
            }
            catch (Exception e)
            {
                // After a cancel request, any exception is reported as a cancel whatever its type.
                // Without one, the exception's message is shown as a failure.
                if (installCancellation.IsCancellationRequested)
                    MessageBox.Show(this, "The install was cancelled.", "Install", MessageBoxButton.OK, MessageBoxImage.Information);
                else
                    MessageBox.Show(this, e.Message, "Install failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Reached after success, failure or cancel alike, so the controls come back and the
            // button text is refreshed.
            SetBusy(false);
            ShowPlayInstall();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            App.Settings.WindowState = WindowState;
            App.Settings.WindowTop = Top;
            App.Settings.WindowLeft = Left;
            App.Settings.WindowWidth = Width;
            App.Settings.WindowHeight = Height;
            // Settings and the profile list are saved separately; both happen before the base
            // class handles the close.
            App.Settings.Save();
            ApplicationViewModel.Current.Save();
            base.OnClosing(e);
        }

        private void SetBusy(bool busy)
        {
            // true shows the progress panel and disables the profile panel, launcher panel and
            // Play/Install button; false reverses all four.
            pnlProgress.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
            pnlProfile.IsEnabled = !busy;
            pnlLauncher.IsEnabled = !busy;
            btnPlayInstall.IsEnabled = !busy;
        }

        /// <summary>
        /// Loads the selected profile's style and banner.
        /// </summary>
        private void ShowProfile()
        {
            var profile = ApplicationViewModel.Current.SelectedProfile;
            // With no selection nothing is loaded, and only the button text is refreshed.
            if (profile != null)
                profile.LoadStyle();
            ShowPlayInstall();
        }

        private void ShowPlayInstall()
        {
            // PlayInstallText is a translation key; a key missing from the language file is shown
            // as the key itself.
            btnPlayInstall.Content = Translate.GetTranslation(ApplicationViewModel.Current.PlayInstallText);
        }

        private void ShowUser()
        {
            var user = UserManager.Current.Data.CurrentUser;
            txtUser.Text = user == null ? "Not logged in" : user.DisplayName + (ApplicationViewModel.Current.IsOffline ? " (offline)" : "");
        }

        private bool ShowLogin()
        {
            // ShowDialog gives true only when RefreshUserWindow set DialogResult after a
            // successful login. Cancelling or closing gives false.
            bool loggedIn = new RefreshUserWindow() { Owner = this }.ShowDialog() == true;
            // Only a successful login clears offline mode; a cancelled one leaves it as it was.
            if (loggedIn)
                ApplicationViewModel.Current.IsOffline = false;
            ShowUser();
            return loggedIn;
        }

        private async void btnPlayInstall_Click(object sender, RoutedEventArgs e)
        {
            var profile = ApplicationViewModel.Current.SelectedProfile;
            if (profile == null)
                return;
            // An uninstalled profile is only installed by this click; a later click starts it.
            if (!profile.IsInstalled)
            {
                await InstallAsync(profile);
                return;
            }
            // With no user, the login dialog comes first, and cancelling it stops the launch.
            if (UserManager.Current.Data.CurrentUser == null && !ShowLogin())
                return;
            // The music is paused before the game starts and is not resumed here.
            if (Soundhandler.IsPlaying)
                Soundhandler.PlayOrPause();
            profile.Run(UserManager.Current.Data.CurrentUser);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The token reaches profile.InstallAsync, and DownloadFile.Cancel is called as well.
            // InstallAsync's catch then sees IsCancellationRequested and reports a cancel rather
            // than a failure.
            installCancellation.Cancel();
            DownloadFile.Cancel();
        }

        private void cmbProfiles_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ShowProfile();
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            // The new profile joins the list only if the edit window's Save runs; the button text
            // is refreshed either way.
            new ProfileEditWindow(new ProfileViewModel()) { Owner = this }.ShowDialog();
            ShowPlayInstall();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            var profile = ApplicationViewModel.Current.SelectedProfile;
            if (profile == null)
                return;
            new ProfileEditWindow(profile) { Owner = this }.ShowDialog();
            ShowPlayInstall();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            var profile = ApplicationViewModel.Current.SelectedProfile;
            if (profile == null || MessageBox.Show(this, "Delete the profile " + profile.Name + " and its folder?", "Delete profile", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;
            // The files go first, then the profile leaves the list, the selection is cleared and
            // the list is saved, so the saved list no longer names it.
            profile.DeleteLocalFiles();
            ApplicationViewModel.Current.Profiles.Remove(profile);
            ApplicationViewModel.Current.SelectedProfile = null;
            ApplicationViewModel.Current.Save();
            ShowPlayInstall();
        }

        private void btnConfigs_Click(object sender, RoutedEventArgs e)
        {
            var profile = ApplicationViewModel.Current.SelectedProfile;
            if (profile != null)
                new VelroraConfigsWindow(profile) { Owner = this }.ShowDialog();
        }

        private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            var profile = ApplicationViewModel.Current.SelectedProfile;
            if (profile != null)
                profile.OpenFolder();
        }

        private async void btnImportPack_Click(object sender, RoutedEventArgs e)
        {
            if (new ImportPackWindow() { Owner = this }.ShowDialog() == true)
            {
                // The pack's style and banner are in the profile only now.
                ShowProfile();
                // ImportPackWindow's Install has already added the new profile and selected it, so
                // this installs the imported pack.
                await InstallAsync(ApplicationViewModel.Current.SelectedProfile);
            }
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            new SettingsWindow() { Owner = this }.ShowDialog();
            ShowPlayInstall();
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            ShowLogin();
        }

        private void chkSound_Click(object sender, RoutedEventArgs e)
        {
            bool soundOn = chkSound.IsChecked == true;
            var user = UserManager.Current.Data.CurrentUser;
            // With nobody logged in, the choice lasts only for this session.
            if (user != null)
            {
                user.SoundOn = soundOn;
                UserManager.Current.Save();
            }
            Soundhandler.Muted = !soundOn;
            // PlayOrPause flips the current state, so it is called only when playback disagrees
            // with the box.
            if (soundOn != Soundhandler.IsPlaying)
                Soundhandler.PlayOrPause();
        }
    }
}
