/*
 * Gathers independent path and file helpers that share no state, so each can be called on its own.
 */
using System.Collections.Generic;

namespace Shogidokoro {
    /// <summary>
    /// パスに関するユーティリティ
    /// </summary>
    static class PathUtil {

        /// <summary>
        /// 棋譜ファイルの形式を拡張子に変換する
        /// </summary>
        /// <param name="type">棋譜ファイルの形式</param>
        /// <returns>拡張子</returns>
        public static string KifuTypeToExtension(KifuType type) {
            // Formats other than the four listed give an empty extension.
            string extension = "";
            if (type == KifuType.CSA) {
                extension = ".csa";
            }
            else if (type == KifuType.KIF) {
                extension = ".kif";
            }
            else if (type == KifuType.KI2) {
                extension = ".ki2";
            }
            else if (type == KifuType.PSN) {
                extension = ".psn";
            }

            return extension;
        }

        /// <summary>
        /// 相対パスを取得する
        /// </summary>
        /// <param name="rootPath">ルートフォルダのパス</param>
        /// <param name="filePath">ファイルのフルパス</param>
        /// <returns>相対パス</returns>
        public static string GetRelativePath(string rootPath, string filePath) {
            string relativePath = "";
            // Only lengths are compared, so filePath is expected to start with rootPath. Example:
            // root C:\kifu\ (8 characters) and file C:\kifu\a\b.kif have directory C:\kifu\a (9),
            // giving a\b.kif. For C:\kifu\b.kif the directory C:\kifu has 7, giving b.kif.
            if (System.IO.Path.GetDirectoryName(filePath).Length > rootPath.Length) {
                // ルートより奥の階層にあるなら…
                // rootPathは\で終わるので、長さは+1不要
                relativePath = filePath.Substring(rootPath.Length);
            }
            else {
                // 同一階層にあるなら…
                relativePath = System.IO.Path.GetFileName(filePath);
            }

            return relativePath;
        }

        /// <summary>
        /// 有効なファイル名に変換する
        /// </summary>
        /// <param name="str">文字列</param>
        /// <returns>有効なファイル名の文字列</returns>
        public static string ValidFileName(string str) {
            string invalidFileName = str;
            // Each invalid character becomes '_', so the result keeps the input's length.
            foreach (char c in System.IO.Path.GetInvalidFileNameChars()) {
                invalidFileName = invalidFileName.Replace(c, '_');
            }
            return invalidFileName;
        }

        /// <summary>
        /// 対局エンジンリストからパスが一致する対局エンジンを取得する
        /// </summary>
        /// <param name="eng">変更したい対局エンジン</param>
        /// <param name="engineList">対局エンジンリスト</param>
        public static Engine GetEngineFromList(Engine eng, List<Engine> engineList) {
            foreach (Engine engine in engineList) {
                if (engine.Path.Equals(eng.Path)) {
                    return engine;
                }
            }
            // No match returns a new Engine rather than null, so callers always get an object.
            return new Engine();
        }

        /// <summary>
        /// フォルダ内のファイル一覧を取得する（読めないフォルダは飛ばす）
        /// </summary>
        public static List<string> EnumerateAccessibleFiles(string path, System.IO.SearchOption searchOption) {
            var result = new List<string>();
            var pending = new Stack<string>();
            pending.Push(path);
            // An explicit stack replaces recursion, so subfolders are visited in reverse of the
            // order GetDirectories returns them.
            while (pending.Count > 0) {
                string dir = pending.Pop();
                try {
                    // If GetFiles is denied, the folder adds nothing; if only GetDirectories is
                    // denied, its files are already kept. Other exception types are not caught.
                    result.AddRange(System.IO.Directory.GetFiles(dir, "*.*"));
                    if (searchOption == System.IO.SearchOption.AllDirectories) {
                        foreach (string sub in System.IO.Directory.GetDirectories(dir)) {
                            pending.Push(sub);
                        }
                    }
                }
                catch (System.UnauthorizedAccessException) {
                }
            }
            return result;
        }

    }
}
