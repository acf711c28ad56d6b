using RenroLor.ViewModels;

namespace RenroLor.Views.Common
{
    /// <summary>
    /// Shows the game's output while it runs.
    /// </summary>
    public partial class OutputWindow : BaseWindow
    {
        public OutputWindow(ProfileViewModel profile)
        {
            InitializeComponent();
            Title = "Output: " + profile.Name;
        }

        /// <summary>
        /// Called from the game's output threads, so the line is handed to the window's thread.
        /// </summary>
        public void addLine(string line)
        {
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                txtOutput.AppendText(line + "\n");
                txtOutput.ScrollToEnd();
            }));
        }
    }
}
