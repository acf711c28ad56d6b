/*
 * Edits a profile's config file in a dialog. The constructor picks a ConfigManager for the
 * profile's version and builds the file path under the profile's "config" folder. On load, the
 * window checks that the file exists, reads its metadata, parses it into a view model and makes
 * that the DataContext. Save validates the values, commits them, backs up the old file and writes
 * the new one. Load failures close the dialog with DialogResult false.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RenroLor.Logics.Configs;
using RenroLor.Models;
using RenroLor.ViewModels;
using System.IO;
using RenroLor.lang;

namespace RenroLor.Views.Profiles
{
    /// <summary>
    /// VelroraConfigsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VelroraConfigsWindow : Window
    {
        /// <summary>
        /// Serves as DataContext only until the view model built on load takes over.
        /// </summary>
        ProfileViewModel profile;
        VelroraConfigViewModel viewModel;

        ConfigManager configManager;
        string configPath;
        public VelroraConfigsWindow(ProfileViewModel profile)
        {
            MouseDown += WindowTools.onMouseDown;

            InitializeComponent();
            this.profile = profile;
            DataContext = profile;
            Loaded += VelroraConfigsScreen_Loaded;

            configManager = new ConfigManager(profile.VelroraVersion);
            // For example, Location "C:\p" with FileName "a.cfg" gives "C:\p\config\a.cfg".
            configPath = Path.Combine(this.profile.Location, "config", configManager.FileName);
        }

        private void VelroraConfigsScreen_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loaded fires once the dialog is showing, so setting DialogResult here closes it
                // at once.
                if (!File.Exists(configPath))
                {
                    MessageBox.Show(Owner, Translate.GetTranslation("messagebox.velroraconfig.notexist"), Translate.GetTranslation("messagebox.velroraconfig.cantopen"), MessageBoxButton.OK, MessageBoxImage.Stop);
                    DialogResult = false;
                    return;
                }

                VelroraConfigMeta meta = configManager.LoadConfigMeta();
                //如果不是新的配置文件，询问后直接打开
                if (meta == null)
                {
                    if (MessageBox.Show(Owner, Translate.GetTranslation("messagebox.velroraconfig.notsupported", configManager.FileName), Translate.GetTranslation("messagebox.velroraconfig.cantopen"), MessageBoxButton.YesNo, MessageBoxImage.Stop) == MessageBoxResult.Yes)
                        ProcessHelper.LaunchFile(configPath);

                    DialogResult = false;
                    return;
                }

                // Parse or LoadConfigMeta may throw; the catch below reports a wrong format and
                // closes the dialog.
                viewModel = new VelroraConfigViewModel(configManager.Parse(configPath), meta);

                this.DataContext = viewModel;
            }
            catch
            {
                MessageBox.Show(Owner, Translate.GetTranslation("messagebox.velroraconfig.wrongformat"), Translate.GetTranslation("messagebox.velroraconfig.cantopen"), MessageBoxButton.OK, MessageBoxImage.Stop);
                DialogResult = false;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            var errors = viewModel.Validate();
            // Each error becomes one line of the message, and nothing is written while any remain.
            if (errors != null && errors.Any())
            {
                MessageBox.Show(Owner, Translate.GetTranslation("messagebox.velroraconfig.outofrange", string.Join(Environment.NewLine, errors)), Translate.GetTranslation("messagebox.velroraconfig.cantsave"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            ForgeConfig config = viewModel.CommitChanges();

            // The backup is taken before Save and overwritten on every save, so only the latest
            // prior content is kept.
            System.IO.File.Copy(configPath, configPath + ".bak", true);
            configManager.Save(configPath, config);
            MessageBox.Show(Owner, Translate.GetTranslation("messagebox.velroraconfig.savedmessage"), Translate.GetTranslation("messagebox.velroraconfig.savedtitle"), MessageBoxButton.OK);
            DialogResult = true;
        }

        private void btnOpenFile_Click(object sender, RoutedEventArgs e)
        {
            // Opens the path through the shell's file association, with no existence check here.
            System.Diagnostics.Process.Start(configPath);
        }

        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            // Inside the item template, the button's DataContext is the config item whose value
            // list gets the new entry.
            if ((sender as Button).DataContext is VelroraConfigItemViewModel item)
                item.ValueListString.Add(new VelroraConfigStringValueViewModel(item));
        }

        /// <summary>
        /// The button sits in a value row, and that row removes itself through its own Remove.
        /// </summary>
        private void ButtonRemove_Click(object sender, RoutedEventArgs e)
        {
            ((sender as Button).DataContext as VelroraConfigStringValueViewModel).Remove();
        }
    }
}
