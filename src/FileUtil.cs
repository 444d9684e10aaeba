/*
 * Reads a text file of positions, using the encoding EncodingUtil picks for the path with "utf-8"
 * as its second argument, and splits it into lines on CRLF, LF or CR, with empty lines dropped.
 * KifuUtil.IsSFENProbably tests each line. HasValidPosition stops at the first line that passes,
 * while SetSfenList collects every line that passes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Shogidokoro {
	/// <summary>
	/// 局面ファイルに関するメソッドを格納したクラス
	/// </summary>
	static class PositionFileUtil {

		#region 有効な局面ファイルか判断

		/// <summary>
		/// 局面ファイルが有効かを判断する
		/// </summary>
		public static bool HasValidPosition(string path) {
			var utf8 = EncodingUtil.GetEncoding(path, "utf-8");
			var allText = File.ReadAllText(path, utf8);
			// An empty file returns false without splitting or testing any line.
			if (string.IsNullOrEmpty(allText)) {
				return false;
			}
			// 局面ごとに分割
			string[] sfenArray = allText.Split(
				new string[] { "\r\n", "\n", "\r" },
				StringSplitOptions.RemoveEmptyEntries
			);
			// 1つでも妥当と判断できる局面が含まれているかどうか
			foreach (var word in sfenArray) {
				// A single plausible line is enough, so a file with one good position among many
				// bad lines still counts as valid.
				if (KifuUtil.IsSFENProbably(word)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 局面文字列のリストを得る
		/// </summary>
		public static void SetSfenList(string path, List<string> sfenList) {
			var utf8 = EncodingUtil.GetEncoding(path, "utf-8");
			var allText = File.ReadAllText(path, utf8);
			if (string.IsNullOrEmpty(allText)) {
				return;
			}
			// 局面ごとに分割
			foreach (var word in allText.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries)) {
				if (KifuUtil.IsSFENProbably(word)) {
					// The caller's list is appended to, not cleared, so earlier entries stay and
					// repeated lines are added again.
					sfenList.Add(word);   // 対象のsfenとなりえる
				}
			}
		}
		#endregion
	}
}
