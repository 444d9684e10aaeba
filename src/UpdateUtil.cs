/*
 * Checks the distribution site's version text, downloads the latest zip to the per-user app data
 * folder, and extracts it next to the zip. It then writes a batch file that moves the new files
 * over the install folder and restarts the program. Static state is shared across calls: one
 * HttpClient, the form that receives progress, and the cancellation source for the current
 * download. CancelDownload works only after DownloadAsync has created that source, and
 * MakeBatchFile expects the folder path that Extract returns.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Shogidokoro {
	/// <summary>
	/// 最新バージョンのダウンロードユーティリティ
	/// </summary>
	public class UpdateUtil {
		/// <summary>
		/// HttpClient
		/// </summary>
		private static readonly HttpClient httpClient;
		/// <summary>
		/// 更新フォーム
		/// </summary>
		private static UpdateForm updateForm;
		/// <summary>
		/// キャンセル用キャンセルトークン
		/// </summary>
		private static CancellationTokenSource cancellationTokenSource = null;

		/// <summary>
		/// 静的初期化子
		/// </summary>
		static UpdateUtil() {
			// A single client serves every request here, so the five-second timeout covers both
			// the version check and the zip download.
			httpClient = new HttpClient();
			// タイムアウトを5秒に設定
			httpClient.Timeout = TimeSpan.FromSeconds(5);
		}

		/// <summary>
		/// 将棋所配布サイトからバージョン情報を得る
		/// </summary>
		public static async Task<string> GetVersionAsync() {
			string ret;
			try {
				// Trim drops the trailing newline so the text can be compared as a version. Any
				// failure, including a non-success status, makes this return null.
				ret = (await httpClient.GetStringAsync(Const.ShogidokoroURL + "version/ShogidokoroWin.txt")).Trim();
			}
			catch (Exception) {
				ret = null;
			}
			return ret;
		}

		/// <summary>
		/// 最新版zipファイルをダウンロードする
		/// </summary>
		public static async Task<string> DownloadAsync(UpdateForm form) {
			// The form is kept in a static field so that SetProgress can forward ratios to it
			// while the download runs.
			updateForm = form;
			var url = Const.ShogidokoroURL + "download/Shogidokoro.zip";
			string[] split = url.Split('/');
			// The file name comes from the last URL segment, so the zip lands as Shogidokoro.zip,
			// which is the same name the batch file deletes.
			var downloadPath = Path.Combine(Application.LocalUserAppDataPath, split[split.Length - 1]);
			if (File.Exists(downloadPath)) {
				File.Delete(downloadPath);
			}
			var success = false;
			using (var fileStream = new FileStream(downloadPath, FileMode.Create, FileAccess.Write, FileShare.None)) {
				// A fresh source is made for each download. CancelDownload cancels whichever
				// source was created last.
				cancellationTokenSource = new CancellationTokenSource();
				// Progress captures the synchronization context when it is constructed, so if this
				// runs on the UI thread, SetProgress is called back on that thread.
				var progress = new Progress<float>(SetProgress);
				try {
					// Cancellation, timeout and I/O exceptions are all swallowed here. Any of them
					// leaves success false.
					success = await httpClient.DownloadAsync(url, fileStream, progress, cancellationTokenSource.Token);
				}
				catch (Exception) {
				}
			}
			// The using block has already closed the stream, so the partial file can be deleted
			// here.
			if (!success) {
				if (File.Exists(downloadPath)) {
					File.Delete(downloadPath);
				}
				return null;
			}
			return downloadPath;
		}

		/// <summary>
		/// 最新版zipファイルダウンロードをキャンセルする
		/// </summary>
		public static void CancelDownload() {
			cancellationTokenSource.Cancel();
		}

		/// <summary>
		/// 更新フォームのポインタをnull化する
		/// </summary>
		public static void SetUpdateFormNull() {
			updateForm = null;
		}

		/// <summary>
		/// ダウンロード進捗を設定する
		/// </summary>
		public static void SetProgress(float ratio) {
			// After SetUpdateFormNull, progress reports become no-ops instead of reaching a closed
			// form.
			updateForm?.SetProgress(ratio);
		}

		/// <summary>
		/// 最新版zipファイルを展開する
		/// </summary>
		public static string Extract(string downloadPath) {
			var extractPath = Path.GetDirectoryName(downloadPath);
			string extractDirPath = null;
			using (ZipArchive archive = ZipFile.OpenRead(downloadPath)) {
				// The top folder comes from the first entry: "Shogidokoro/Shogidokoro.exe" gives
				// "Shogidokoro". An empty archive, or a first entry with no '/', gives null.
				if ((archive.Entries.Count > 0) && (archive.Entries[0].FullName.IndexOf('/') != -1)) {
					string[] words = archive.Entries[0].FullName.Split('/');
					extractDirPath = Path.Combine(Path.GetDirectoryName(downloadPath), words[0]);
				}
			}
			if (extractDirPath == null) {
				return null;
			}
			try {
				if (Directory.Exists(extractDirPath)) {
					// ExtractToDirectory throws if a target file already exists, so any earlier
					// extracted folder is removed first.
					Directory.Delete(extractDirPath, true);
				}
				// Entry names are decoded as Shift_JIS. An exception during extraction returns
				// null.
				ZipFile.ExtractToDirectory(downloadPath, extractPath, Encoding.GetEncoding("shift_jis"));
			}
			catch (Exception) {
				return null;
			}
			return extractDirPath;
		}

		/// <summary>
		/// 上書き用のバッチファイルを作る
		/// </summary>
		public static string MakeBatchFile(string extractDirPath) {
			// The batch uses these relative names and bare file names, so they resolve against its
			// working directory, which must be the folder holding the zip and the extracted
			// folder.
			var updateDirName = Path.GetFileName(extractDirPath);
			var updateExe = Path.Combine(updateDirName, "Shogidokoro.exe");
			var updateJaDir = Path.Combine(updateDirName, "ja");
			var updateJaResources = Path.Combine(updateJaDir, "Shogidokoro.resources.dll");
			var updateRead = Path.Combine(updateDirName, "お読みください.txt");
			var downloadZip = "Shogidokoro.zip";
			var msgvbs = "msgbox.vbs";
			var batFile = "Update.bat";
			var currentJaDir = Path.Combine(Application.StartupPath, "ja");
			var currentExe = Path.Combine(Application.StartupPath, "Shogidokoro.exe");
			var batPath = Path.Combine(Path.GetDirectoryName(extractDirPath), batFile);
			var currentExeName = Path.GetFileName(Application.ExecutablePath);
			var batText = "";

			batText += "@echo off" + Environment.NewLine;
			var text = "Failed to update Shogidokoro.";
			var errorMsg = "Change the locale setting of Windows to Japanese.";
			batText += $"if not exist \"{Application.StartupPath}\" (" + Environment.NewLine;
			// The echo writes a one-line VBScript into msgbox.vbs and then runs it. The ^& escapes
			// stop cmd from treating & as a command separator, so the VBScript receives its own
			// concatenation operator.
			batText += $"\techo MsgBox \"{text}\" ^& vbCrLf ^& \"{errorMsg}\", vbCritical, \"Error\" > {msgvbs} & {msgvbs}" + Environment.NewLine;
			batText += ") else (" + Environment.NewLine;
			// The move comes after a one-second pause. Windows refuses to overwrite an executable
			// while its process is still running.
			batText += "\ttimeout /t 1 /nobreak > nul" + Environment.NewLine;
			batText += $"\tmove /y {updateExe} \"{Application.StartupPath}\"" + Environment.NewLine;
			batText += $"\trd /s /q \"{currentJaDir}\"" + Environment.NewLine;
			// When the program runs from drive C, the whole ja folder is moved. On other drives a
			// new ja folder is created, only the resources DLL is moved into it, and the emptied
			// source folder is removed.
			if (Application.StartupPath.StartsWith(@"C:")) {
				batText += $"\tmove /y {updateJaDir} \"{Application.StartupPath}\"" + Environment.NewLine;
			}
			else {
				batText += $"\tmd \"{currentJaDir}\"" + Environment.NewLine;
				batText += $"\tmove /y {updateJaResources} \"{currentJaDir}\"" + Environment.NewLine;
				batText += $"\trd {updateJaDir}" + Environment.NewLine;
			}
			if (Encoding.Default.WebName.Equals("shift_jis")) {
				batText += $"\tmove /y {updateRead} \"{Application.StartupPath}\"" + Environment.NewLine;
			}
			// If the new exe or ja folder is still in the update folder, the move failed, and an
			// error box is shown instead of restarting.
			batText += $"\tif exist {updateExe} (" + Environment.NewLine;
			batText += $"\t\techo MsgBox \"{Properties.Resources.FailedToUpdate}\", vbCritical, \"{Properties.Resources.Error}\" > {msgvbs} & {msgvbs}" + Environment.NewLine;
			batText += $"\t) else if exist {updateJaDir} (" + Environment.NewLine;
			batText += $"\t\techo MsgBox \"{Properties.Resources.FailedToUpdate}\", vbCritical, \"{Properties.Resources.Error}\" > {msgvbs} & {msgvbs}" + Environment.NewLine;
			batText += "\t) else (" + Environment.NewLine;
			// If the running exe has another name, that old file is deleted and the user is told
			// its name. The fresh copy always arrives as Shogidokoro.exe.
			if (currentExeName.Equals("Shogidokoro.exe") == false) {
				batText += $"\t\tif exist \"{Application.ExecutablePath}\" (" + Environment.NewLine;
				batText += $"\t\t\tdel \"{Application.ExecutablePath}\"" + Environment.NewLine;
				var text2 = string.Format(Properties.Resources.ExeNameChanged, currentExeName);
				batText += $"\t\t\techo MsgBox \"{text2}\", vbInformation, \"{Properties.Resources.Confirm}\" > {msgvbs} & {msgvbs}" + Environment.NewLine;
				batText += "\t\t)" + Environment.NewLine;
			}
			batText += $"\t\tstart \"\" \"{currentExe}\"" + Environment.NewLine;
			batText += "\t)" + Environment.NewLine;
			batText += ")" + Environment.NewLine;
			// Cleanup removes the zip, the extracted folder and any message script, and the batch
			// deletes itself last.
			batText += $"del {downloadZip}" + Environment.NewLine;
			batText += $"rd /s /q {updateDirName}" + Environment.NewLine;
			batText += $"if exist {msgvbs} (" + Environment.NewLine;
			batText += $"\tdel {msgvbs}" + Environment.NewLine;
			batText += ")" + Environment.NewLine;
			batText += $"del {batFile}" + Environment.NewLine;
			// When the system ANSI code page is Shift_JIS, the batch is written in it so that
			// Japanese paths and messages match what cmd reads.
			if (Encoding.Default.WebName.Equals("shift_jis")) {
				File.WriteAllText(batPath, batText, Encoding.GetEncoding("shift_jis"));
			}
			else {
				File.WriteAllText(batPath, batText);
			}
			return batPath;
		}
	}
}
