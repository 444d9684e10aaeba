/*
 * Launches engine programs with redirected standard input and output, and sends them text commands
 * while echoing each one to a debug form. MakeProcess decides how the file is run: directly,
 * through java for .jar files, or through bash for text files off Windows. StartProcess starts it
 * and wires up the output handler, and SendToEngine writes lines to it. DebugFormUtil holds one
 * static form reference, which SetDebugForm must set before any command is sent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Shogidokoro.Properties;

namespace Shogidokoro {

    /// <summary>
    /// プロセスに関するユーティリティ
    /// </summary>
    static class ProcessUtil {

        /// <summary>
        /// プロセスを生成する
        /// </summary>
        /// <param name="enginePath">対局エンジンへのパス</param>
        /// <returns>プロセス</returns>
        private static Process MakeProcess(string enginePath) {
            Process process = new Process();
            process.StartInfo.FileName = enginePath;	//実行ファイル

            if (enginePath.EndsWith(".jar")) {
                if (OSUtil.IsWindows()) {
                    // Windows
                    process.StartInfo.FileName = Environment.GetEnvironmentVariable("ComSpec");
                    // Only the file name is passed, because WorkingDirectory is set to the
                    // engine's folder below.
                    process.StartInfo.Arguments = string.Format("/c java -jar \"{0}\"", Path.GetFileName(enginePath));
                }
                else {
                    process.StartInfo.FileName = "/bin/bash";
                    // bash -c receives the name as a separate argument that becomes $0, so the
                    // name is quoted by bash rather than placed inside the single-quoted script.
                    process.StartInfo.Arguments = string.Format("-c 'java -jar \"$0\"' \"{0}\"", Path.GetFileName(enginePath));
                }
            }
            else if (!OSUtil.IsWindows()) {
                // それ以外でmimeのtextが当てはまればシェルスクリプトとして実行する
                string output = null;
                // Any failure to run /usr/bin/file leaves output null, and the engine is then
                // started directly.
                try {
                    Process process2 = new Process();
                    process2.StartInfo.FileName = "/usr/bin/file";
                    process2.StartInfo.Arguments = string.Format("--mime '{0}'", enginePath);
                    process2.StartInfo.UseShellExecute = false;	//シェル機能を使用しない
                    process2.StartInfo.RedirectStandardOutput = true;	//標準出力をリダイレクトする
                    process2.StartInfo.CreateNoWindow = true;					//コンソール・ウィンドウを開かない
                    process2.Start();
                    output = process2.StandardOutput.ReadToEnd();
                    process2.WaitForExit();
                    process2.Close();
                }
                catch (Exception) {
                }

                string s = string.Format("{0}: text/", Path.GetFileName(enginePath));
                // Example: for /x/eng.sh the tool prints a line such as "/x/eng.sh: text/plain;
                // ...", which contains "eng.sh: text/", so the file is run through bash.
                if (output != null && output.IndexOf(s) != -1) {
                    process.StartInfo.FileName = "/bin/bash";
                    process.StartInfo.Arguments = string.Format("\"{0}\"", Path.GetFileName(enginePath));
                }
            }

            process.StartInfo.CreateNoWindow = true;				//コンソール・ウィンドウを開かない
            process.StartInfo.UseShellExecute = false;					//シェル機能を使用しない
            process.StartInfo.WorkingDirectory =
                Path.GetDirectoryName(enginePath);	 //カレントディレクトリ
            // Both standard streams are redirected so commands can be written and output read
            // asynchronously; this requires UseShellExecute to be false.
            process.StartInfo.RedirectStandardOutput = true;				//標準出力をリダイレクトする
            process.StartInfo.RedirectStandardInput = true;				//リダイレクトする
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;  //ウィンドウを非表示にして実行

            return process;
        }

        /// <summary>
        /// プロセスを起動する
        /// </summary>
        /// <param name="process">起動したプロセス</param>
        /// <param name="path">起動する対象のパス</param>
        /// <param name="handler">イベントハンドラ</param>
        /// <returns>起動成功ならtrue、失敗ならfalse</returns>
        public static bool StartProcess(ref Process process, string path, DataReceivedEventHandler handler) {
            bool b = false;
            try {
                // A still-running earlier process held in the ref variable is killed first, and
                // any error from that is ignored.
                if (process != null && !process.HasExited) {
                    process.Kill();
                }
            }
            catch (Exception) {
            }

            try {
                process = MakeProcess(path);
                // The handler is attached before Start, and BeginOutputReadLine comes after it
                // because asynchronous reading can only begin on a started process.
                process.OutputDataReceived += handler;
                process.Start();
                process.BeginOutputReadLine();
                b = true;
            }
            catch (Exception ex) {
                // On failure the ref variable becomes null, the message is shown, and false is
                // returned.
                process = null;
                MessageBox.Show(ex.Message, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return b;
        }

        /// <summary>
        /// プロセスを起動する
        /// </summary>
        /// <param name="path">起動する対象のパス</param>
        /// <param name="handler">イベントハンドラ</param>
        /// <returns>起動したプロセス</returns>
        public static Process StartProcess(string path, DataReceivedEventHandler handler) {
            Process process = null;
            // Returns null when the start fails.
            StartProcess(ref process, path, handler);
            return process;
        }

        /// <summary>
        /// プロセスにコマンドを送る
        /// </summary>
        /// <param name="process">プロセス</param>
        /// <param name="command">コマンド</param>
        public static void SendToEngine(Process process, string command) {
            DebugFormUtil.AppendLogText(">C:" + command);
            process.StandardInput.WriteLine(command);
        }
    }

    /// <summary>
    /// デバッグフォームに関するユーティリティ
    /// </summary>
    static class DebugFormUtil {
        /// <summary>
        /// デバッグフォーム
        /// </summary>
        private static DebugForm debugForm;

        /// <summary>
        /// デバッグフォームを設定
        /// </summary>
        /// <param name="form">デバッグフォーム</param>
        public static void SetDebugForm(DebugForm form) {
            debugForm = form;
        }

        /// <summary>
        /// デバッグフォームにログを追加
        /// </summary>
        /// <param name="line">ログの文字列</param>
        public static void AppendLogText(string line) {
            // Throws if SetDebugForm has not yet supplied a form.
            debugForm.AppendLogText(line);
        }
    }
}
