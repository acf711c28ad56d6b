/*
 * Dialog holding a path to java.exe, typed or browsed. OK stores the text unchecked in JavaPath
 * and closes with true; any other close leaves JavaPath null.
 */
using System.Windows;
using Microsoft.Win32;

namespace RenroLor.Views.Settings
{
    public partial class SelectJavaWindow : BaseWindow
    {
        public string JavaPath { get; private set; }

        public SelectJavaWindow(string currentPath)
        {
            InitializeComponent();
            txtPath.Text = currentPath;
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            // The browse dialog starts at the current text and accepts only files named java.exe.
            var dialog = new OpenFileDialog() { Filter = "java.exe|java.exe", FileName = txtPath.Text };
            if (dialog.ShowDialog(this) == true)
                txtPath.Text = dialog.FileName;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            JavaPath = txtPath.Text;
            DialogResult = true;
        }
    }
}
