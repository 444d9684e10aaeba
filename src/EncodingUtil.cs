/*
 * Guesses a text file's encoding from its raw bytes, and supplies helpers for the default encoding
 * and for checking engine-name suffixes. GetEncoding(string, string) reads the whole file and
 * hands the bytes to GetEncoding(byte[]). That method tries a UTF-16 check first, then
 * escape-sequence checks, then scores three multibyte patterns and picks a strict winner. A null
 * result means no decision, and the caller substitutes its fallback encoding.
 */
using System;
using System.IO;
using System.Text;

namespace Shogidokoro {
    /// <summary>
    /// エンコードに関するユーティリティ
    /// </summary>
    static class EncodingUtil {

        /// <summary>
        /// ファイルパスから文字コードを推測する
        /// </summary>
        /// <param name="path">ファイルパス</param>
        /// <param name="defaultEncoding">デフォルトのエンコード</param>
        /// <returns>エンコード</returns>
        public static Encoding GetEncoding(string path, string defaultEncoding) {
            FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
            byte[] bytes = new byte[fileStream.Length];
            fileStream.Read(bytes, 0, bytes.Length);
            fileStream.Close();

            // A null from the byte-level check falls back to defaultEncoding, looked up by name.
            // This includes an empty file, where no loop finds anything.
            Encoding encoding = GetEncoding(bytes);
            if (encoding == null) {
                // 失敗した時はデフォルトのエンコーディングを使用
                encoding = Encoding.GetEncoding(defaultEncoding);
            }

            return encoding;
        }

        /// <summary>
        /// バイト配列から文字コードを推測する
        /// </summary>
        /// <param name="byts">ファイルを読み込んだバイト配列</param>
        /// <returns>エンコード</returns>
        public static Encoding GetEncoding(byte[] byts) {
            int length = byts.Length;
            int utf16lecontrolcodetimes = 0;	// UTF16推定の制御文字判定回数
            int utf16leothercodetimes = 0;		// UTF16推定の制御文字以外判定回数

            int utf8Code = 0;
            int sjisCode = 0;
            int eucCode = 0;

            // UTF16pre判定：制御文字を含むか
            for (int i = 0; i < length; i++) {
                // 制御文字
                if (byts[i] <= 0x06 || byts[i] == 0x7f || byts[i] == 0xff) {
                    // Bytes 0x00 to 0x06, 0x7F and 0xFF count as control bytes. A 0x00 that is not
                    // the last byte and follows a byte up to 0x7F also counts as UTF-16LE
                    // evidence; for example, 0x41 0x00 0x0A 0x00 counts at index 1.
                    utf16lecontrolcodetimes++;

                    // UTF16LEでの制御文字 or 改行判定(0x0a 0x00) or (0x0d 0x00)
                    if (length - 1 > i && byts[i] == 0x00 && i > 0 && byts[i - 1] <= 0x7f) {
                        utf16leothercodetimes++;
                    }
                }
            }
            // UTF16pre判定
            if (utf16lecontrolcodetimes > 0) {
                // Once any control byte is seen, the decision ends here: Encoding.Unicode if there
                // is evidence, otherwise null. No multibyte scoring is done for such data.
                if (utf16leothercodetimes > 0) {
                    return Encoding.Unicode;
                }
                else {
                    return null;
                }
            }

            // JISかどうか判定
            for (int i = 0; i < length - 1; i++) {
                // An ESC byte (0x1B) decides at the first escape sequence it recognises. A
                // following byte of 0x80 or more returns ASCII, and each listed sequence returns
                // code page 50220. An ESC followed by anything else is passed over, and the scan
                // goes on.
                byte key = byts[i];
                byte key2 = byts[i + 1];
                // ASCII圏内
                if (key == 0x1b) {
                    // ESC
                    if (key2 >= 0x80) {
                        return Encoding.ASCII;
                    }
                    // $が続くならばJIS
                    if (length - 2 > i && key2 == '$' && byts[i + 2] == '@') {
                        return Encoding.GetEncoding(50220);
                    }
                    else if (length - 2 > i && key2 == '$' && byts[i + 2] == 'B') {
                        return Encoding.GetEncoding(50220);
                    }
                    // or (ESC & @ ESC $ B)
                    else if (length - 5 > i && key2 == '&' && byts[i + 2] == '@' && byts[i + 3] == 0x1b && byts[i + 4] == '$' && byts[i + 5] == 'B') {
                        return Encoding.GetEncoding(50220);
                    }
                    else if (length - 3 > i && key2 == '$' && byts[i + 2] == '(' && byts[i + 3] == 'D') {
                        return Encoding.GetEncoding(50220);
                    }
                    else if (length - 2 > i && key2 == '(') {
                        if (byts[i + 2] == 'B' || byts[i + 2] == 'J') {
                            return Encoding.GetEncoding(50220);
                        }
                    }
                    if (length - 2 > i && key2 == '(' && byts[i + 2] == 'I') {
                        return Encoding.GetEncoding(50220);
                    }
                }
            }

            // EUC-JPかどうか判定
            Int32 i3 = 0;
            while (i3 < length - 1) {
                byte key = byts[i3];
                byte key2 = byts[i3 + 1];
                //	全角文字
                if ((key >= 0xa1 && key <= 0xfe) && (key2 >= 0xa1 && key2 <= 0xfe)) {
                    // A pair of bytes in 0xA1 to 0xFE, or 0x8E followed by 0xA1 to 0xDF, scores 2.
                    // The three-byte branch is reached only for 0x8E followed by 0xE0 to 0xFE.
                    // Matched bytes are skipped, so no byte is scored twice.
                    eucCode += 2;			// euc候補
                    i3++;
                }
                // 半角文字
                else if (key == 0x8e && (key2 >= 0xa1 && key2 <= 0xdf)) {
                    eucCode += 2;
                    i3++;
                }
                // JIS third
                else if (key == 0x8e && (key2 >= 0xa1 && key2 <= 0xfe) && length - 2 > i3 && byts[i3 + 2] >= 0xa1 && byts[i3 + 2] <= 0xfe) {
                    eucCode += 3;
                    i3 += 2;
                }
                i3++;
            }

            // SJISかどうか判定
            for (int i2 = 0; i2 < length - 1; i2++) {
                byte key = byts[i2];
                byte key2 = byts[i2 + 1];

                if (((key >= 0x81 && key <= 0x9f) || (key >= 0xe0 && key <= 0xfc)) && ((key2 >= 0x40 && key2 <= 0x7e) || (key2 >= 0x80 && key2 <= 0xfc))) {
                    // A lead byte in 0x81 to 0x9F or 0xE0 to 0xFC, followed by 0x40 to 0x7E or
                    // 0x80 to 0xFC, scores 2, and both bytes are skipped.
                    sjisCode += 2;
                    i2++;
                }
            }

            // UTF8かどうかを判定
            for (int i = 0; i < length - 1; i++) {
                byte key = byts[i];
                byte key2 = byts[i + 1];
                // バイナリ バイト列の内容		Unicode範囲(16進)		UTF-8 バイト列(2進)
                // 1 0xxxxxxx					0000 0000-0000 007F	0xxxxxxx
                // 2 110xxxxx 10xxxxxx			0000 0080-0000 07FF	110xxxxx 10xxxxxx
                // 3 1110xxxx 10xxxxxx 10xxxxxx	0000 0800-0000 FFFF	1110xxxx 10xxxxxx 10xxxxxx
                // 4 11110xxx 10xxxxxx 10xxxxxx 10xxxxxx	0001 0000-0010 FFFF	11110xxx 10xxxxxx 10xxxxxx 10xxxxxx
                // 5 111110xx 10xxxxxx 10xxxxxx 10xxxxxx 10xxxxxx	0020 0000-03FF FFFF	111110xx 10xxxxxx 10xxxxxx 10xxxxxx 10xxxxxx
                // 6 1111110x 10xxxxxx 10xxxxxx 10xxxxxx 10xxxxxx 10xxxxxx	0400 0000-7FFF FFFF	1111110x 10xxxxxx 10xxxxxx 10xxxxxx 10xxxxxx 10xxxxxx

                if ((key >= 0xc0 && key <= 0xdf) && (key2 >= 0x80 && key2 <= 0xbf)) {
                    // Only two- and three-byte sequences score; longer lead bytes are passed over
                    // one byte at a time.
                    utf8Code += 2;
                    i++;
                }
                else if (length - 2 > i && (key >= 0xe0 && key <= 0xef) && (key2 >= 0x80 && key2 <= 0xbf) && byts[i + 2] >= 0x80 && byts[i + 2] <= 0xbf) {
                    utf8Code += 3;
                    i += 2;
                }
            }

            // 評価する。	最大のものを求める
            if (eucCode > sjisCode && eucCode > utf8Code) {
                return Encoding.GetEncoding(51932);
            }
            else if (sjisCode > eucCode && sjisCode > utf8Code) {
                return Encoding.GetEncoding(932);
            }
            else if (utf8Code > eucCode && utf8Code > sjisCode) {
                return Encoding.UTF8;
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// デフォルトのエンコードを返す
        /// </summary>
        /// <returns>デフォルトのエンコード</returns>
        public static Encoding GetDefaultEncoding() {
            // Encoding.Default is returned only when its web name is shift_jis; any other system
            // default gives UTF-8.
            if (Encoding.Default.WebName.Equals("shift_jis")) {
                return Encoding.Default;
            }

            // 英語版ではシフトJISが使えないため
            return Encoding.UTF8;
        }

        /// <summary>
        /// 対局エンジンの表示名の接尾辞に使えない文字を探す
        /// </summary>
        /// <param name="str">判定する文字列</param>
        /// <returns>使えない文字があればその文字、なければ空文字列</returns>
        public static string CanUseForEngineSuffix(string str) {
            // UTF-8にしないのは、シフトJISとUTF-8をつなげて１つの文字へ読み込まれたりするのを防ぐ
            // UTF-8以外だとこのケースはうまく読み込まれるが、UTF-8だと失敗するため
            Encoding encoding = Encoding.GetEncoding("shift_jis");

            // 5c問題(シフトJISで"表"などの文字をファイルにしたあと開くとき"表"の2バイト目が\として認識される問題)や
            // 発音を表す記号が含まれた文字をXMLへシリアライズするとき、正確に "\" に置換されない問題を防ぐ
            char[] invalidChars = System.IO.Path.GetInvalidFileNameChars();

            // Scans one UTF-16 unit at a time and returns the first one that takes more than one
            // byte in Shift_JIS or is an invalid file-name character. So "ab" gives "", while "a表"
            // gives "表".
            for (int i=0; i<str.Length; ++i) {
                string s = str.Substring(i, 1);
                if (encoding.GetByteCount(s) > 1) {
                    return s;
                }

                foreach (char c in invalidChars) {
                    if (c.ToString().Equals(s)) {
                        return s;
                    }
                }
            }

            return "";
        }
    }
}
