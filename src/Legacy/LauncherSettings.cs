/*
 * Legacy serializable launcher settings: Java location and arguments, volume, and window placement
 * and state, defaulting to a 1024 by 768 window at 100,100.
 */
using System;
using System.Windows;

namespace RenroLor.Legacy {
	[Serializable]
	public class LauncherSettings {
		private string customJavaLocation;
		private float volume = 0.7f;
		private string javaArgs = "-XX:HeapDumpPath=MojangTricksIntelDriversForPerformance_javaw.exe_minecraft.exe.heapdump -Xmx1024m -XX:MaxPermSize=128m";
		public WindowState windowState;
		public double windowTop = 100;
		public double windowLeft = 100;
		public double windowHeight = 768;
		public double windowWidth = 1024;

		public string CustomJavaLocation {
			get {
				return customJavaLocation;
			}
			set {
				customJavaLocation = value;
			}
		}

		public float Volume {
			get {
				return volume;
			}
			set {
				volume = value;
			}
		}

		public string JavaArgs {
			get {
				// A null or empty stored value is replaced by the default string and written back
				// to the field, so later reads return the default too.
				if (javaArgs == null || javaArgs == "") {
					//This is the default value
					javaArgs = "-XX:HeapDumpPath=MojangTricksIntelDriversForPerformance_javaw.exe_minecraft.exe.heapdump -Xmx1024m -XX:MaxPermSize=128m";
				}
				return javaArgs;
			}
			set {
				javaArgs = value;
			}
		}
	}
}
