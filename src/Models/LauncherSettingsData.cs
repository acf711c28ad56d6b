/*
 * Plain settings record holding the legacy LauncherSettings fields as properties, plus Language
 * and ExperimentalMode. It sets no defaults, so unset values keep their type defaults.
 */
using System.Windows;

namespace RenroLor.Models
{
    public class LauncherSettingsData
    {
        public string CustomJavaLocation { get; set; }
        public float Volume { get; set; }
        public string JavaArgs { get; set; }
        public double WindowWidth { get; set; }
        public double WindowHeight { get; set; }
        public double WindowTop { get; set; }
        public double WindowLeft { get; set; }
        public WindowState WindowState { get; set; }
        public string Language { get; set; }
        public bool ExperimentalMode { get; set; }
    }
}
