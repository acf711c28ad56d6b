/*
 * Shows a crash log and sends it through IssueReporter to the Velrora repository, then tells the
 * user whether it was sent, already reported, blocked or failed. The button stays disabled while a
 * report is being sent, so one click sends one report.
 */
using System.Linq;
using System.Net.Http;
using System.Windows;
using RenroLor.Logics.GitHub;

namespace RenroLor.Views.Common
{
    /// <summary>
    /// Shows a crash log and sends it as a report on the Velrora repository.
    /// </summary>
    public partial class ErrorReportWindow : BaseWindow
    {
        private readonly string log;
        private readonly string velroraVersion;

        public ErrorReportWindow(Window owner, string log, string velroraVersion)
        {
            InitializeComponent();
            Owner = owner;
            this.log = log;
            this.velroraVersion = velroraVersion;
            txtLog.Text = log;
        }

        private async void btnReport_Click(object sender, RoutedEventArgs e)
        {
            btnReport.IsEnabled = false;
            // The first exception line tells one crash from another when duplicates are checked.
            string compact = log.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Contains("Exception"));
            ReportResult result;
            try
            {
                // compact is null when no log line contains "Exception", and it is passed on as
                // is. The title carries the Velrora version, for example "Crash report (Velrora
                // 1.2)" for version 1.2.
                result = await new IssueReporter().SubmitReport("Crash report (Velrora " + velroraVersion + ")", log, compact, GitHubRepository.Velrora, velroraVersion);
            }
            catch (HttpRequestException)
            {
                // A request that never got an answer counts as Failed; StatusCode is not set here,
                // so the message shows its default.
                result = new ReportResult() { Type = ReportResultType.Failed };
            }
            switch (result.Type)
            {
                case ReportResultType.Success:
                    MessageBox.Show(this, "The report was sent. Thank you!", "Report");
                    break;
                case ReportResultType.Failed:
                    MessageBox.Show(this, "The report could not be sent (" + result.StatusCode + ").", "Report");
                    break;
                case ReportResultType.Duplicated:
                    MessageBox.Show(this, "This crash was reported already.", "Report");
                    break;
                case ReportResultType.Blocked:
                    MessageBox.Show(this, "No more reports can be sent today.", "Report");
                    break;
            }
            // Re-enabled after every handled result, so the user can try again.
            btnReport.IsEnabled = true;
        }
    }
}
