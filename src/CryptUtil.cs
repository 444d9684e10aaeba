/*
 * Turns a string into Base64 text of its DES-encrypted UTF-8 bytes, and back again. Both
 * directions derive the DES key and IV from the same fixed string through ResizeBytesArray, so
 * text from Crypt only decrypts with Decrypt while that string and the resizing stay unchanged. No
 * state is kept between calls; each call builds its own provider and streams.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Shogidokoro {
    /// <summary>
    /// 暗号化に関するユーティリティ
    /// </summary>
    static class CryptUtil {
        /// <summary>
        /// 暗号化アルゴリズムの秘密鍵 ※変更しないこと
        /// </summary>
        private static string key = "passwordKey";

        /// <summary>
        /// 平文を暗号文に変換する
        /// </summary>
        /// <param name="normalStr">平文</param>
        /// <returns>暗号文</returns>
        public static string Crypt(string normalStr) {
            // 平文をバイト配列に変換 
            byte[] normalBytes = Encoding.UTF8.GetBytes(normalStr);

            // 暗号化プロバイダを作成
            DESCryptoServiceProvider cryptProvider = new DESCryptoServiceProvider();

            // 秘密鍵をバイト配列に変換
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);

            // 秘密鍵の長さを調整 
            cryptProvider.Key = ResizeBytesArray(keyBytes, cryptProvider.Key.Length);
            // The IV is built from the same bytes as the key, and with DES both are 8 bytes long,
            // so the two arrays come out identical.
            cryptProvider.IV = ResizeBytesArray(keyBytes, cryptProvider.IV.Length);

            // 暗号化オブジェクトを作成
            MemoryStream stream = new MemoryStream();
            ICryptoTransform ct = cryptProvider.CreateEncryptor();
            CryptoStream cs = new CryptoStream(stream, ct, CryptoStreamMode.Write);

            // 平文を暗号化する
            cs.Write(normalBytes, 0, normalBytes.Length);
            // FlushFinalBlock writes the padded last block; reading the MemoryStream before it
            // would lose the tail of the ciphertext.
            cs.FlushFinalBlock();

            // 暗号化した文字列を作成
            byte[] cryptBytes = stream.ToArray();
            cs.Close();
            stream.Close();

            // Base64で文字列化して返す
            return Convert.ToBase64String(cryptBytes);
        }

        /// <summary>
        /// 暗号文を平文に戻す
        /// </summary>
        /// <param name="cryptStr">暗号文</param>
        /// <returns>平文</returns>
        public static string Decrypt(string cryptStr) {
            // 暗号化プロバイダを作成
            DESCryptoServiceProvider cryptProvider = new DESCryptoServiceProvider();

            // 秘密鍵をバイト配列に変換
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);

            // 秘密鍵の長さを調整 
            cryptProvider.Key = ResizeBytesArray(keyBytes, cryptProvider.Key.Length);
            cryptProvider.IV = ResizeBytesArray(keyBytes, cryptProvider.IV.Length);

            // 復号オブジェクトを作成
            MemoryStream stream = new MemoryStream(Convert.FromBase64String(cryptStr));
            // Text that is not Base64 has already thrown a FormatException on the line before.
            // Ciphertext made with other key bytes can fail with a CryptographicException once the
            // reader reaches the final block.
            ICryptoTransform ct = cryptProvider.CreateDecryptor();
            CryptoStream cs = new CryptoStream(stream, ct, CryptoStreamMode.Read);
            StreamReader sr = new StreamReader(cs, Encoding.UTF8);

            // 復号したデータを取得
            string normalStr = sr.ReadToEnd();

            // 閉じる
            sr.Close();
            cs.Close();
            stream.Close();

            return normalStr;
        }

        /// <summary>
        /// 指定されたバイト配列の長さを変更する
        /// </summary>
        /// <param name="bytes">もとの配列</param>
        /// <param name="newSize">新しい配列のサイズ</param>
        private static byte[] ResizeBytesArray(byte[] bytes, int newSize) {
            // Bytes that are not written stay 0, so shorter input is zero-padded. Longer input is
            // folded, with byte i XORed into position i mod newSize. Example: 11 bytes into 8
            // leaves positions 3 to 7 as copies and sets positions 0 to 2 to byte0^byte8,
            // byte1^byte9 and byte2^byte10.
            byte[] newBytes = new byte[newSize];
            if (bytes.Length <= newSize) {
                // 新しい配列の方が長い時は、末尾に0を追加する
                for (int i = 0; i < bytes.Length; i++) {
                    newBytes[i] = bytes[i];
                }
            }
            else {
                int pos = 0;
                for (int i = 0; i < bytes.Length; i++) {
                    // 新しい配列の方が短い時は、XORをとる
                    newBytes[pos++] ^= bytes[i];
                    if (pos >= newBytes.Length) {
                        pos = 0;
                    }
                }
            }

            return newBytes;
        }

    }
}
