/*
 * Loads an optional per-engine text file of whitespace-separated word pairs into a dictionary and
 * looks strings up in it, falling back to the key itself. The loader creates the dictionary only
 * when it finds a usable pair, so callers pass it by ref and the lookup accepts null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Shogidokoro {
    /// <summary>
    /// Dictionaryに関するユーティリティ
    /// </summary>
    static class DictionaryUtil {

        /// <summary>
        /// 変換ファイルから文字列のマッピングを取得する
        /// </summary>
        /// <param name="enginePath">対局エンジンへのパス</param>
        /// <param name="dictionary">変換情報</param>
        public static void GetJapaneseStringFromConvertFile(string enginePath, ref Dictionary<string, string> dictionary) {
            // Example: an engine at C:\eng\foo.exe is paired with C:\eng\foo_ja.txt.
            string convertFilePath = Path.Combine(Path.GetDirectoryName(enginePath), Path.GetFileNameWithoutExtension(enginePath)) + "_ja.txt";
            if (!File.Exists(convertFilePath)) {
                return;
            }

            // 文字コードの判定をうまくやる
            Encoding encoding = EncodingUtil.GetEncoding(convertFilePath, "utf-8");
            string fileContents = File.ReadAllText(convertFilePath, encoding);
            if (string.IsNullOrEmpty(fileContents))
                return;

            string[] lines = fileContents.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines) {
                if (!line.StartsWith("#")) {
                    char[] charsToTrim = { ' ', '\t' };
                    // A line must split into exactly two tokens on spaces and tabs, so values
                    // containing spaces are dropped. A repeated key keeps the later value.
                    string[] keyValue = line.Split(charsToTrim, StringSplitOptions.RemoveEmptyEntries);
                    if (keyValue.Length == 2) {
                        if (dictionary == null) {
                            dictionary = new Dictionary<string, string>();
                        }
                        dictionary[keyValue[0]] = keyValue[1];
                    }
                }
            }
        }

        /// <summary>
        /// 日本語名から文字列を取得する
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="dictionary">文字列の対応表</param>
        /// <returns>変換結果の文字列</returns>
        public static string GetJapaneseString(string key, Dictionary<string, string> dictionary) {
            // Returns key unchanged when the dictionary is null or has no entry for it.
            string ret = key;
            string result;
            if (dictionary != null) {
                if (dictionary.TryGetValue(key, out result)) {
                    ret = result;
                }
            }
            return ret;
        }
    }
}
