using System.Windows;
using RenroLor.lang;
using RenroLor.Logics.Managers;
using RenroLor.ViewModels;

namespace RenroLor
{
    public partial class App : Application
    {
        public static LauncherSettingsViewModel Settings { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Settings are created first: the language just below and the main window's place and
            // size are read from them.
            Settings = new LauncherSettingsViewModel();
            Translate.SetLanguage(Settings.Language);
            VelroraServer.Load();
            ApplicationViewModel.Current.LoadProfiles();
            new MainWindow().Show();
        }
    }
}
