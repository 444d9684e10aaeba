/*
 * Reads the running assembly's file version, turns dotted version strings into comparable
 * integers, and compares them. It also finds the newest earlier settings folder among the siblings
 * of the per-user app data folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Shogidokoro {
	/// <summary>
	/// バージョン番号に関するユーティリティ
	/// </summary>
	internal static class VersionUtil {
		#region バージョン

		/// <summary>
		/// バージョン番号文字列を得る
		/// </summary>
		public static string GetVersionString() {
			var info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			var fileVersion = info.FileVersion;

			return fileVersion.Substring(0, fileVersion.Length - 2);
		}

		/// <summary>
		/// バージョン番号4つの連結された数値を返す(AABBCCDD)
		/// </summary>
		public static int GetVersionNumber(string version) {
			var ret = 0;
			string[] words = version.Split('.');
			if (words.Length == 4) {
				var major = -1;
				var minor = -1;
				var revision1 = -1;
				var revision2 = -1;
				var success = int.TryParse(words[0], out major)
					&& int.TryParse(words[1], out minor)
					&& int.TryParse(words[2], out revision1)
					&& int.TryParse(words[3], out revision2);
				if (success) { ret = (((1000000 * major) + (10000 * minor)) + (100 * revision1)) + revision2; }
			}
			else if (words.Length == 3) {
				var major = -1;
				var minor = -1;
				var revision1 = -1;
				var success = int.TryParse(words[0], out major)
					&& int.TryParse(words[1], out minor)
					&& int.TryParse(words[2], out revision1);
				if (success) { ret = ((10000 * major) + (100 * minor)) + revision1; }
			}
			return ret;
		}

		/// <summary>
		/// バージョン比較
		/// </summary>
		public static bool GreaterThan(this string str1, string str2) {
			var v1 = GetVersionNumber(str1);
			var v2 = GetVersionNumber(str2);
			return v1 > v2;
		}

		/// <summary>
		/// 現在のバージョン以下で、もっともバージョンの高い設定フォルダのパス取得
		/// </summary>
		public static int GetOldVersion(out string oldDirPath, out string oldDirName) {
			var fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
			var currentVersion = GetVersionNumber(fileVersion);
			var directories = Directory.GetDirectories(Path.GetDirectoryName(Application.LocalUserAppDataPath));
			var oldVersion = 0;
			oldDirPath = "";
			oldDirName = "";
			foreach (var dir in directories) {
				var name = Path.GetFileName(dir);
				var ver = GetVersionNumber(name);
				// Folder names that do not parse give 0 and are skipped. A folder counts only if
				// it is no newer than the running version, is newer than the best found so far,
				// and holds all three settings files. When none qualify, the method returns 0 and
				// empty strings.
				if ((ver > oldVersion) && (ver <= currentVersion)) {
					var shogidokoro = Path.Combine(dir, "Shogidokoro.xml");
					var engine = Path.Combine(dir, "Engine.xml");
					var gameResult = Path.Combine(dir, "GameResult.xml");
					if (File.Exists(shogidokoro) && File.Exists(engine) && File.Exists(gameResult)) {
						oldVersion = ver;
						oldDirPath = dir;
						oldDirName = name;
					}
				}
			}
			return oldVersion;
		}
		#endregion
	}
}
