/*
 * Binds the form to App.Settings, lists the languages that have a file in lang/, and selects the
 * saved one, or en_US when none is saved. Choosing a language loads its texts at once.
 */
using System.Windows;
using System.Windows.Controls;
using RenroLor.lang;

namespace RenroLor.Views.Settings
{
    /// <summary>
    /// Edits App.Settings; each change is saved by the settings themselves.
    /// </summary>
    public partial class SettingsWindow : BaseWindow
    {
        public SettingsWindow()
        {
            InitializeComponent();
            DataContext = App.Settings;
            txtJava.Text = App.Settings.JavaLocation;
            cmbLanguage.ItemsSource = Translate.GetLanguages();
            cmbLanguage.SelectedItem = App.Settings.Language ?? Translate.DefaultLanguage;
        }

        private void btnSelectJava_Click(object sender, RoutedEventArgs e)
        {
            // A null result from ShowSelectJava is taken as a rejected Java; the box is refreshed
            // from JavaLocation either way.
            if (App.Settings.ShowSelectJava(this, App.Settings.JavaLocation) == null)
                MessageBox.Show(this, "That is not a usable Java: java.exe needs unpack200.exe beside it.", "Select Java", MessageBoxButton.OK, MessageBoxImage.Warning);
            txtJava.Text = App.Settings.JavaLocation;
        }

        private void cmbLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedItem in the constructor may raise this as well, which reloads the
            // saved language.
            App.Settings.Language = (string)cmbLanguage.SelectedItem;
            Translate.SetLanguage(App.Settings.Language);
        }
    }
}
