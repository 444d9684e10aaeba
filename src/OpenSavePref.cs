/*
 * Remembers the last folder used for each kind of file dialog: opening and saving game records,
 * opening and saving game analyses, and saving board images. SetInitialDirectory points a dialog
 * at the remembered folder for its DialogType and trims its file name. SaveInitialDirectory stores
 * the folder of the dialog's chosen file under that type, so the next SetInitialDirectory for the
 * same type starts there.
 */
using System.IO;
using System.Windows.Forms;

namespace Shogidokoro {
    /// <summary>
    /// ファイルのオープン・セーブダイアログ用の設定クラス
    /// </summary>
    public class OpenSavePref {
        /// <summary>
        /// 棋譜ファイルの読み込みパス
        /// </summary>
        public string openGameDir { get; set; }

        /// <summary>
        /// 棋譜ファイルの保存用パス
        /// </summary>
        public string saveGameDir { get; set; }

        /// <summary>
        /// 棋譜解析ファイルの読み込みパス
        /// </summary>
        public string openGameAnalysisDir { get; set; }

        /// <summary>
        /// 棋譜解析ファイルの保存用のパス
        /// </summary>
        public string saveGameAnalysisDir { get; set; }

        /// <summary>
        /// 盤面画像ファイルの保存用パス
        /// </summary>
        public string saveImageDir { get; set; }

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// プロパティをクリアする
        /// </summary>
        public OpenSavePref() {
            // An empty string means no folder is remembered, and SetInitialDirectory then leaves
            // the dialog's own initial folder in place.
            openGameDir = "";
            saveGameDir = "";
            openGameAnalysisDir = "";
            saveGameAnalysisDir = "";
            saveImageDir = "";
        }
        #endregion

        #region 関数
        /// <summary>
        /// ファイルダイヤログの初期設定
        /// </summary>
        /// <param name="dialog">ファイルダイアログ</param>
        /// <param name="type">ダイアログの用途</param>
        public void SetInitialDirectory(FileDialog dialog, DialogType type) {
            string path = "";
            switch (type) {
                case DialogType.OpenGame:
                    path = openGameDir;
                    break;

                case DialogType.SaveGame:
                    path = saveGameDir;
                    break;

                case DialogType.OpenGameAnalysis:
                    path = openGameAnalysisDir;
                    break;

                case DialogType.SaveGameAnalysis:
                    path = saveGameAnalysisDir;
                    break;

                case DialogType.SaveImage:
                    path = saveImageDir;
                    break;

                // An unknown dialog type keeps the empty path, so no initial folder is set.
                default:
                    break;
            }

            // A stored folder that no longer exists is skipped, leaving InitialDirectory as it
            // was. The file name is trimmed either way, for example C:\kifu\game.kif becomes game.
            if (Directory.Exists(path)) {
                dialog.InitialDirectory = path;
            }

            //拡張子を除いたファイル名だけにする
            dialog.FileName = Path.GetFileNameWithoutExtension(dialog.FileName);
        }

        /// <summary>
        /// ファイルダイヤログのフォルダパスを保存
        /// </summary>
        /// <param name="dialog">ファイルダイアログ</param>
        /// <param name="type">ダイアログの用途</param>
        public void SaveInitialDirectory(FileDialog dialog, DialogType type) {
            // Keeps only the folder part of the chosen file, so C:\kifu\game.kif stores C:\kifu.
            string path = Path.GetDirectoryName(dialog.FileName);

            switch (type) {
                case DialogType.OpenGame:
                    openGameDir = path;
                    break;

                case DialogType.SaveGame:
                    saveGameDir = path;
                    break;

                case DialogType.OpenGameAnalysis:
                    openGameAnalysisDir = path;
                    break;

                case DialogType.SaveGameAnalysis:
                    saveGameAnalysisDir = path;
                    break;

                case DialogType.SaveImage:
                    saveImageDir = path;
                    break;

                // An unknown dialog type stores nothing.
                default:
                    break;
            }
        }
        #endregion
    }
}
