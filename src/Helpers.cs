using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Microsoft.VisualBasic.Devices;

namespace RenroLor
{
    public static class SystemUtils
    {
        /// <summary>
        /// Physical memory in MB.
        /// </summary>
        public static ulong GetSystemMemory()
        {
            return new ComputerInfo().TotalPhysicalMemory / 1024 / 1024;
        }
    }

    public static class VersionHelper
    {
        public static string GetLauncherVersionString()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }

    public static class ProcessHelper
    {
        /// <summary>
        /// Opens the file with the program the system has for it.
        /// </summary>
        public static void LaunchFile(string path)
        {
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
    }

    public static class WindowTools
    {
        /// <summary>
        /// Drags the window while the left button is held on it.
        /// </summary>
        public static void onMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
                ((Window)sender).DragMove();
        }
    }

    public static class GuidExtensions
    {
        /// <summary>
        /// The client token as the account service wants it: 32 hex digits, no dashes.
        /// </summary>
        public static string ToMCFormat(this Guid guid)
        {
            return guid.ToString("N");
        }
    }
}
