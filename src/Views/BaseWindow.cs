/*
 * Base window for the launcher's views. It records a page view named after the concrete window
 * type when it loads and flushes telemetry when it closes.
 */
using System.ComponentModel;
using System.Windows;
using Microsoft.ApplicationInsights;

namespace RenroLor.Views {
    public class BaseWindow : Window {
        protected TelemetryClient pageAnalytics = new TelemetryClient();

        public BaseWindow() {
            this.Loaded += new RoutedEventHandler(this.BaseWindow_Loaded);
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e) {
            // GetType() returns the subclass, so each derived window reports its own name.
            this.pageAnalytics.TrackPageView(this.GetType().Name);
        }

        protected override void OnClosing(CancelEventArgs e) {
            if (pageAnalytics != null)
            {
                pageAnalytics.Flush();
            }
            base.OnClosing(e);
        }

        // Copy the location from the old window onto this one, so it opens where the old one was
        public void SubWindowLocationChanged(object sender, System.EventArgs e) {
            // The sender must be a Window, or the cast throws.
            Window subWindow = (Window)sender;
            this.Top = subWindow.Top;
            this.Left = subWindow.Left;
        }
    }
}
