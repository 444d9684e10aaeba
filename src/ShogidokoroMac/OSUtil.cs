/*
 * Reads the OS version as one number and reports whether the app is shown with the dark
 * appearance.
 */
using System;
using AppKit;
using Foundation;

namespace ShogidokoroMac {
	static class OSUtil {
		public static int GetOSVersion() {
			var Version = NSProcessInfo.ProcessInfo.OperatingSystemVersion;
			// Packs major and minor into one integer: 10.14 gives 1014 and 11.0 gives 1100, so
			// plain integer comparison orders versions.
			return (int)(Version.Major * 100 + Version.Minor);
		}

		public static bool IsDarkMode() {
			// Dark appearance does not exist before 10.14, so older systems always report light
			// mode.
			if (GetOSVersion() < 1014) {
				return false;
			}
			return NSApplication.SharedApplication.EffectiveAppearance.Name.Equals("NSAppearanceNameDarkAqua");
		}
	}
}
