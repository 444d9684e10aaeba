/*
 * Holds fonts shared across the app, built once by the static constructor the first time any
 * member is used. The font for move times depends on the localized resource language.
 */
using ShogidokoroMac.Properties;
using AppKit;

namespace ShogidokoroMac {
	static class FontUtil {
		public static NSFont KifuMoveTimeFont;
		public static NSFont MonoNumberFont;
		public static NSFont MonoNumberSmallFont;
		/// <summary>
		/// Kept as a name as well as a font so callers such as CustomHeaderCell can build their own
		/// attributed strings at other sizes.
		/// </summary>
		public static string MonoBoundFontName = "Menlo";
		public static NSFont MonoBoundFont;

		static FontUtil() {
			// Osaka-Mono at 14 points is used only for the Japanese resources; every other
			// language gets Courier at 12.
			if (Resources.Language.Equals("Japanese")) {
				KifuMoveTimeFont = NSFont.FromFontName("Osaka-Mono", 14);
			} else {
				KifuMoveTimeFont = NSFont.FromFontName("Courier", 12);
			}

			MonoNumberFont = NSFont.MonospacedDigitSystemFontOfSize(12, NSFontWeight.Regular);
			MonoNumberSmallFont = NSFont.MonospacedDigitSystemFontOfSize(11, NSFontWeight.Regular);
			MonoBoundFont = NSFont.FromFontName(MonoBoundFontName, 11);
		}
	}
}
