/*
 * Handles the main window's life cycle, the resizing of the name and time panel, keyboard and
 * drag-and-drop input, and the File and Edit menus. On load it sizes the panel, opens a game or
 * analysis file given on the command line, and starts an update check that is not awaited. The
 * open and save handlers share one openFileDialog and one saveFileDialog. Each sets the dialog's
 * Tag to "" while it is shown and back to null afterwards, and the update prompt and drag-enter
 * check read that Tag to stay quiet. saveFileDialog_FileOk reads the dialog's Title to tell which
 * save is in progress. Copy commands pick a format from viewPref.KifuType and pass it to
 * MakeKifuString or MakeBoardString.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Pipes;
using System.Media;
using System.Reflection;
using System.Windows.Forms;

namespace Shogidokoro
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Reads the embedded resource "Shogidokoro.sounds.&lt;soundName&gt;.wav" into memory,
		/// writes it to the temp folder and stores the resulting path in path[num]. For soundName
		/// "x" and num 2, path[2] becomes &lt;temp&gt;\Shogidokoro.x.wav. num must be a valid index
		/// of path.
		/// </summary>
		private void MakeSoundTempFile(Assembly assembly, string soundName, int num, string[] path)
		{
			string resource = String.Format("Shogidokoro.sounds.{0}.wav", soundName);
			Stream stream = assembly.GetManifestResourceStream(resource);
			Byte[] buffer = new Byte[stream.Length];
			stream.Read(buffer, 0, buffer.Length);
			stream.Close();

			// The name has no per-process part, so every running instance writes the same file. An
			// old copy is deleted before the rewrite, and FormClosed removes these files only when
			// no other instance is running.
			path[num] = System.IO.Path.Combine(System.IO.Path.GetTempPath(), String.Format("Shogidokoro.{0}.wav", soundName));
			if (System.IO.File.Exists(path[num])) {
				System.IO.File.Delete(path[num]);
			}
			System.IO.File.WriteAllBytes(path[num], buffer);
		}

		/// <summary>
		/// Builds baseBitmap, the static background at the picture box's size, and replaces the
		/// previous one on each call. It draws the two piece stands, the board texture, the grid,
		/// and in edit mode the two king stands with their labels.
		/// </summary>
		private void MakeBaseBitmap()
		{
			baseBitmap = new Bitmap(boardPictureBox.Width, boardPictureBox.Height);

			Graphics g = Graphics.FromImage(baseBitmap);

			// 駒台は反転しない
			Rectangle sourceRect = new Rectangle(Point.Empty, goteKomadaiRect.Size);
			// Both stands copy the same top-left region of the selected texture, scaled into each
			// destination rectangle.
			g.DrawImage(boardBitmaps[viewPref.BoardNum], goteKomadaiRect, sourceRect, GraphicsUnit.Pixel);
			g.DrawImage(boardBitmaps[viewPref.BoardNum], senteKomadaiRect, sourceRect, GraphicsUnit.Pixel);

			// The source size comes from boardBitmaps[0] whatever BoardNum is selected.
			sourceRect.Size = boardBitmaps[0].Size;
			g.DrawImage(boardBitmaps[viewPref.BoardNum], boardRect, sourceRect, GraphicsUnit.Pixel);
			// The grid is drawn after the texture so it lies on top, and a separate grid image is
			// used when the view is rotated.
			g.DrawImage(isBoardViewRotated ? rotatedMasuBitmap : masuBitmap, boardRect, sourceRect, GraphicsUnit.Pixel);

			// 玉台
			if (boardMode == BoardMode.Edit) {
				// The king stands reuse the texture's top-left komaSize region.
				sourceRect.Size = komaSize;
				g.DrawImage(boardBitmaps[viewPref.BoardNum], senteKingKomadaiRect, sourceRect, GraphicsUnit.Pixel);
				g.DrawImage(boardBitmaps[viewPref.BoardNum], goteKingKomadaiRect, sourceRect, GraphicsUnit.Pixel);
				// When the view is rotated the captions swap, so the upper stand is labelled as
				// the first player's king.
				goteKingLabel.Text = isBoardViewRotated ? Properties.Resources.SenteKing : Properties.Resources.GoteKing;
				senteKingLabel.Text = isBoardViewRotated ? Properties.Resources.GoteKing : Properties.Resources.SenteKing;
				// Label locations are in form coordinates, and subtracting the picture box
				// location turns them into bitmap coordinates. A label at (500,120) with the box
				// at (10,30) is drawn at (490,90).
				Point dest1 = goteKingLabel.Location - new Size(boardPictureBox.Location);
				Point dest2 = senteKingLabel.Location - new Size(boardPictureBox.Location);
				// DrawToBitmap paints the label controls into the background image itself.
				goteKingLabel.DrawToBitmap(baseBitmap, new Rectangle(dest1, goteKingLabel.Size));
				senteKingLabel.DrawToBitmap(baseBitmap, new Rectangle(dest2, senteKingLabel.Size));
			}

			// Only the Graphics object is released; baseBitmap stays in use.
			g.Dispose();
		}

		/// <summary>
		/// Passes each stored engine setting through PathUtil.GetEngineFromList with the current
		/// engineList and writes the result back. This covers the human-side engines for local,
		/// server, floodgate, Denou and P2P matches, plus the tournament gauntlet, problem and
		/// analysis engines.
		/// </summary>
		private void AdoptPrefEngines()
		{
			// エンジンの差し替え
			matchPref.SenteHumanEngine.Engine = PathUtil.GetEngineFromList(matchPref.SenteHumanEngine.Engine, engineList);
			matchPref.GoteHumanEngine.Engine = PathUtil.GetEngineFromList(matchPref.GoteHumanEngine.Engine, engineList);

			serverMatchPref.HumanEngine.Engine = PathUtil.GetEngineFromList(serverMatchPref.HumanEngine.Engine, engineList);
			serverMatchFloodgatePref.HumanEngine.Engine = PathUtil.GetEngineFromList(serverMatchFloodgatePref.HumanEngine.Engine, engineList);
			serverMatchDenouPref.HumanEngine.Engine = PathUtil.GetEngineFromList(serverMatchDenouPref.HumanEngine.Engine, engineList);

			p2pMatchPref.HumanEngine.Engine = PathUtil.GetEngineFromList(p2pMatchPref.HumanEngine.Engine, engineList);

			tournamentPref.GauntletEngine = PathUtil.GetEngineFromList(tournamentPref.GauntletEngine, engineList);
			problemPref.Engine = PathUtil.GetEngineFromList(problemPref.Engine, engineList);

			analyzePref.Engine = PathUtil.GetEngineFromList(analyzePref.Engine, engineList);
			analyzeGamePref.Engine = PathUtil.GetEngineFromList(analyzeGamePref.Engine, engineList);
		}

		private void MainForm_Load(object sender, EventArgs e)
		{
			// Clamps the saved width between the panel's minimum width and the space left to the
			// client's right edge. With a minimum of 120, a left edge of 600 and a client width of
			// 1000, a saved 50 becomes 120 and a saved 500 becomes 400.
			nameTimePanel.Width = Math.Min(Math.Max(viewPref.NameTimePanelWidth,
					nameTimePanel.MinimumSize.Width), this.ClientSize.Width - nameTimePanel.Left);

			// Element 0 is the executable, so Length 2 means exactly one argument. The extension
			// test ignores case, and any other extension is ignored.
			string[] args = Environment.GetCommandLineArgs();
			if (args.Length == 2) {
				if (args[1].EndsWith(".csa", true, null) || args[1].EndsWith(".kif", true, null) ||
						args[1].EndsWith(".ki2", true, null) || args[1].EndsWith(".bod", true, null) || args[1].EndsWith(".psn", true, null)) {
					OpenKifuFile(args[1]);
				} else if (args[1].EndsWith(".kfk", true, null)) {
					OpenGameAnalysis(args[1]);
				}
			}

			// Called last so any file from the command line is already open. The call is not
			// awaited, so the form finishes loading first.
			CheckUpdateAsync();
		}

		private async void CheckUpdateAsync()
		{
			// 起動時に最新版があれば更新ダイアログを出す
			string newVersionStr = await UpdateUtil.GetVersionAsync();
			// Stops when no version string comes back or the fetched version is not newer than the
			// running one.
			if (String.IsNullOrEmpty(newVersionStr) || !VersionUtil.GreaterThan(newVersionStr, VersionUtil.GetVersionString()))
				return;

			// These checks run after the await because the user may have started something
			// meanwhile. A non-normal board mode, a hidden window or a shown file dialog (non-null
			// Tag) suppresses the prompt.
			if (boardMode != BoardMode.Normal || !Visible || openFileDialog.Tag != null || saveFileDialog.Tag != null)
				return;
			// Any modal form open anywhere in the application, such as a settings dialog, also
			// suppresses the prompt.
			foreach (Form form in Application.OpenForms) {
				if (form.Modal) return;
			}

			using (UpdateForm updateForm = new UpdateForm(newVersionStr)) {
				// Runs the batch file from its own folder only on OK with a path set, then closes
				// the main form, which goes through the usual closing events.
				if (updateForm.ShowDialog(this) == DialogResult.OK && updateForm.BatchFilePath != null) {
					Process.Start(new ProcessStartInfo(updateForm.BatchFilePath) { WorkingDirectory = Path.GetDirectoryName(updateForm.BatchFilePath) });
					Close();
				}
			}
		}

		private void MainForm_SizeChanged(object sender, EventArgs e)
		{
			// サイズ変更イベントが起こった時、infoViewControlがまだ未設定のことがある
			if (infoViewControl[0] == null) return;

			// The panel is only trimmed when not minimized, so a minimized window leaves its width
			// alone. The panel is only ever shrunk here to keep its right edge inside the client
			// area, never widened.
			if (this.WindowState != FormWindowState.Minimized) {
				if (this.ClientSize.Width < nameTimePanel.Right) {
					nameTimePanel.Width = this.ClientSize.Width - nameTimePanel.Left;
				}
			}
			ChangeInfoViewSize();
			// The graph control is kept the same size as the panel that holds it.
			graphControl.Size = graphPanel.Size;
		}

		private void MainForm_MouseDown(object sender, MouseEventArgs e)
		{
			// 形勢パネルの右クリエッジをドラッグ
			if (e.Location.Y >= nameTimePanel.Top && e.Location.Y <= nameTimePanel.Bottom
					&& e.Location.X >= nameTimePanel.Right && e.Location.X <= nameTimePanel.Right + SystemInformation.DragSize.Width - 2) {
				panelResizeInfo.DraggingNow = true;
				nameTimePanel.Refresh();
			}
		}

		private void MainForm_MouseMove(object sender, MouseEventArgs e)
		{
			// Not dragging: entering or leaving the grab strip switches the cursor and
			// IsMouseOnEdge, refreshing the panel only on a change. Dragging: the width follows
			// the pointer within the same clamp used at load.
			if (!panelResizeInfo.DraggingNow) {
				// 形勢パネルの右クリエッジをドラッグ中でない時
				if (panelResizeInfo.IsMouseOnEdge) {
					if (e.Location.Y < nameTimePanel.Top || e.Location.Y > nameTimePanel.Bottom || e.Location.X < nameTimePanel.Right || e.Location.X > nameTimePanel.Right + SystemInformation.DragSize.Width - 2) {
						Cursor = Cursors.Default;
						panelResizeInfo.IsMouseOnEdge = false;
						nameTimePanel.Refresh();
					}
				} else {
					if (e.Location.Y >= nameTimePanel.Top && e.Location.Y <= nameTimePanel.Bottom
							&& e.Location.X >= nameTimePanel.Right && e.Location.X <= nameTimePanel.Right + SystemInformation.DragSize.Width - 2) {
						Cursor = Cursors.SizeWE;
						panelResizeInfo.IsMouseOnEdge = true;
						panelResizeInfo.DrawEdgeLine = true;
						nameTimePanel.Refresh();
					}
				}
			} else {
				// 形勢パネルの右クリエッジをドラッグ中
				nameTimePanel.Width = Math.Min(Math.Max(e.Location.X - nameTimePanel.Left,
						nameTimePanel.MinimumSize.Width), this.ClientSize.Width - nameTimePanel.Left);
			}
		}

		private void MainForm_MouseUp(object sender, MouseEventArgs e)
		{
			// Ends the drag and resets the edge state, then replays MouseMove at the release
			// point. If the pointer is still on the strip, the resize cursor and IsMouseOnEdge
			// come back at once.
			if (panelResizeInfo.DraggingNow) {
				panelResizeInfo.DraggingNow = false;
				panelResizeInfo.IsMouseOnEdge = false;
				this.Cursor = Cursors.Default;
				MainForm_MouseMove(sender, e);
			}
		}

		private void MainForm_MouseLeave(object sender, EventArgs e)
		{
			// 形勢パネルの右クリエッジから外れた状態で、メインフォームから離れた時
			if (panelResizeInfo.IsMouseOnEdge) {
				this.Cursor = Cursors.Default;
				panelResizeInfo.IsMouseOnEdge = false;
				nameTimePanel.Refresh();
			}
		}

		private void MainForm_KeyDown(object sender, KeyEventArgs e)
		{
			// The modifier keys only matter while a piece is held with the mouse; otherwise keys
			// pass through untouched.
			if (!IsKomaMovingWithMouse())
				return;

			if (e.KeyCode == Keys.Menu) {
				// 盤面の反転は、Altキーを押すことでも可能
				e.Handled = true; // メニューを表示しない
				// A held key repeats KeyDown, and this flag turns the repeats into no-ops.
				if (moveKomaInfo.IsAltDown) return;

				moveKomaInfo.IsAltDown = true;
				moveKomaInfo.RedrawInvalidRect = true;
				// Every square moves when the view flips, so the whole picture box is marked for
				// redrawing.
				moveKomaInfo.InvalidRect = new Rectangle(Point.Empty, boardPictureBox.Size);
				boardPictureBox.Invalidate(); // 再描画
			}

			// Shift and Control only change the held piece in edit mode. Alt has no further
			// branch, so it returns at the final else.
			if (boardMode != BoardMode.Edit)
				return;

			if (e.KeyCode == Keys.ShiftKey) {
				if (moveKomaInfo.IsShiftDown) return;
				moveKomaInfo.IsShiftDown = true;
			} else if (e.KeyCode == Keys.ControlKey) {
				if (moveKomaInfo.IsControlDown) return;
				moveKomaInfo.IsControlDown = true;
			} else {
				return;
			}
			// Runs once per real press or release of Shift or Control, so the held piece's image
			// is only rebuilt on a change.
			ChangeMovingKomaBitmapWithKey();
		}

		private void MainForm_KeyUp(object sender, KeyEventArgs e)
		{
			// マウスで駒をつかんで動かしている時でないと、詰将棋で誤動作することがあった
			if (!IsKomaMovingWithMouse())
				return;

			// Releasing Alt only clears the flag here.
			if (e.KeyCode == Keys.Menu) {
				moveKomaInfo.IsAltDown = false;
			}

			if (boardMode != BoardMode.Edit)
				return;

			if (e.KeyCode == Keys.ShiftKey) {
				moveKomaInfo.IsShiftDown = false;
			} else if (e.KeyCode == Keys.ControlKey) {
				moveKomaInfo.IsControlDown = false;
			} else {
				return;
			}
			ChangeMovingKomaBitmapWithKey();
		}

		private void MainForm_DragEnter(object sender, DragEventArgs e)
		{
			// The effect starts as None so any early return refuses the drop. DragDrop is not
			// raised while the effect is None.
			e.Effect = DragDropEffects.None;

			if (!openToolStripMenuItem.Enabled) return;

			// Refuses drops while an owned window is open or while either file dialog is shown.
			if (OwnedForms.Length != 0 || openFileDialog.Tag != null || saveFileDialog.Tag != null)
				return;

			if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
				string[] dropFilePaths = (string[])e.Data.GetData(DataFormats.FileDrop);
				// Exactly one existing file with a game, position or analysis extension is
				// accepted. DragDrop relies on this to read only element 0.
				if (dropFilePaths.Length != 1) return;

				string path = dropFilePaths[0];
				if (!File.Exists(path)) return;
				if (!path.EndsWith(".csa", true, null) && !path.EndsWith(".kif", true, null) &&
						!path.EndsWith(".ki2", true, null) && !path.EndsWith(".bod", true, null) && !path.EndsWith(".psn", true, null) &&
						!path.EndsWith(".kfk", true, null))
					return;

				e.Effect = DragDropEffects.Copy;
			}
		}

		private void MainForm_DragDrop(object sender, DragEventArgs e)
		{
			// Checked again because the menu state can change while the drag is in progress.
			if (!openToolStripMenuItem.Enabled) return;

			string dropFilePath = ((string[])e.Data.GetData(DataFormats.FileDrop))[0];
			// Analysis files (.kfk) go to OpenGameAnalysis; every other accepted extension goes to
			// OpenKifuFile.
			if (dropFilePath.EndsWith(".kfk", true, null)) {
				OpenGameAnalysis(dropFilePath);
			} else {
				OpenKifuFile(dropFilePath);
			}
		}

		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Asks for confirmation only when IsChangeableMode is false. "No" is the default
			// button, so pressing Enter keeps the program open.
			if (!IsChangeableMode()) {
				DialogResult result = MessageBox.Show(Properties.Resources.WantToQuit,
						Properties.Resources.Confirm, MessageBoxButtons.YesNo,
						MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
				if (result == DialogResult.No) {
					e.Cancel = true;
					return;
				}
			}
		}

		private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Sets the closed flag first, then stops engine processes and network connections
			// before the cleanup below.
			mainFormClosed = true;

			KillProcessIfAlive();
			CloseTCPIfOpen();

			// 同じ名前の単独プロセスの場合、一時ファイルを全て削除する
			Process[] arrProcess = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
			if (arrProcess.Length == 1) {
				DeleteTempFiles(komaotoTempPath);
				DeleteTempFiles(eVoiceTempPath);
				DeleteTempFiles(jVoiceTempPath);
			}

			// Preferences, the engine list and game results are written to XML on every close,
			// after the processes and connections are shut down.
			XMLUtil.SavePreference(this); // XML形式の設定を保存
			XMLUtil.SaveEnginePreference(engineList); // XML形式の設定を保存
			XMLUtil.SaveGameResultPreference(gameResultList); // 対局結果履歴を保存
		}

		private void fileToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Every top-level menu calls this when clicked, so a piece held by the mouse is dealt
			// with before a menu opens.
			RefreshBoardIfKomaMovingWithMouse();
		}

		private void editToolStripMenuItem_Click(object sender, EventArgs e)
		{
			RefreshBoardIfKomaMovingWithMouse();
		}

		private void positionEditToolStripMenuItem_Click(object sender, EventArgs e)
		{
			RefreshBoardIfKomaMovingWithMouse();
		}

		private void matchToolStripMenuItem_Click(object sender, EventArgs e)
		{
			RefreshBoardIfKomaMovingWithMouse();
		}

		private void viewToolStripMenuItem_Click(object sender, EventArgs e)
		{
			RefreshBoardIfKomaMovingWithMouse();
		}

		private void helpToolStripMenuItem_Click(object sender, EventArgs e)
		{
			RefreshBoardIfKomaMovingWithMouse();
		}

		private void openToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Ignored while a piece is held with the mouse.
			if (IsKomaMovingWithMouse())
				return;

			openFileDialog.Title = Properties.Resources.LoadGame;
			openSavePref.SetInitialDirectory(openFileDialog, DialogType.OpenGame);
			openFileDialog.Filter = Properties.Resources.OpenKifuFileFilter;
			// Without Japanese and with no earlier file name, filter 4 is preselected; otherwise
			// the last chosen filter is reused. Filter indices start at 1.
			if (!isJapanese && String.IsNullOrEmpty(openFileDialog.FileName)) {
				openFileDialog.FilterIndex = 4;
			} else {
				openFileDialog.FilterIndex = openKifuFilterIndex;
			}

			// Tag is cleared after the dialog whatever its result. The starting folder is saved
			// only on OK.
			openFileDialog.Tag = ""; // ファイル選択ダイアログの表示中
			if (openFileDialog.ShowDialog() == DialogResult.OK) {
				openKifuFilterIndex = openFileDialog.FilterIndex;

				OpenKifuFile(openFileDialog.FileName);
				openSavePref.SaveInitialDirectory(openFileDialog, DialogType.OpenGame);
			}
			openFileDialog.Tag = null;
		}

		private void saveToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (IsKomaMovingWithMouse())
				return;

			// With no current file, Save falls back to Save As.
			if (String.IsNullOrEmpty(currFilePath)) {
				// 上書き保存でないとき
				saveAsToolStripMenuItem_Click(sender, e);
				return;
			}

			// Otherwise the current file is written over in the last used format and encoding,
			// with no prompt.
			string kifuStr = MakeKifuString(currKifuType, true);
			File.WriteAllText(currFilePath, kifuStr, viewPref.SavedFileEncoding);
		}

		private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			saveFileDialog.Title = Properties.Resources.SaveGame;
			openSavePref.SetInitialDirectory(saveFileDialog, DialogType.SaveGame);
			saveFileDialog.Filter = Properties.Resources.SaveKifuFileFilter;
			if (!isJapanese && String.IsNullOrEmpty(saveFileDialog.FileName)) {
				saveFileDialog.FilterIndex = 4; // 「柿木式セミコロン」
			} else {
				saveFileDialog.FilterIndex = saveKifuFilterIndex;
			}

			saveFileDialog.Tag = ""; // ファイル選択ダイアログの表示中
			if (saveFileDialog.ShowDialog() == DialogResult.OK) {
				saveKifuFilterIndex = saveFileDialog.FilterIndex;
				// Maps filter 1 to KIF, 2 to KI2, 3 to CSA and 4 to PSN; any other index keeps the
				// previous format. That format also becomes the one a later Save uses.
				if (saveFileDialog.FilterIndex == 1) { // 「KIF」
					currKifuType = KifuType.KIF;
				} else if (saveFileDialog.FilterIndex == 2) { // 「KI2」
					currKifuType = KifuType.KI2;
				} else if (saveFileDialog.FilterIndex == 3) { // 「CSA」
					currKifuType = KifuType.CSA;
				} else if (saveFileDialog.FilterIndex == 4) { // 「柿木式セミコロン」
					currKifuType = KifuType.PSN;
				}

				string kifuStr = MakeKifuString(currKifuType, true);
				File.WriteAllText(saveFileDialog.FileName, kifuStr, viewPref.SavedFileEncoding);
				// Recording the path lets a later Save write over this file directly.
				SetCurrFilePath(saveFileDialog.FileName);
				openSavePref.SaveInitialDirectory(saveFileDialog, DialogType.SaveGame);
			}
			saveFileDialog.Tag = null;
		}

		private void saveBoardToolStripMenuItem_Click(object sender, EventArgs e)
		{
			saveFileDialog.Title = Properties.Resources.SavePosition;
			openSavePref.SetInitialDirectory(saveFileDialog, DialogType.SaveGame);
			saveFileDialog.Filter = Properties.Resources.SavePositionFileFilter;
			if (!isJapanese && String.IsNullOrEmpty(saveFileDialog.FileName)) {
				saveFileDialog.FilterIndex = 4; // 「柿木式セミコロン」
			} else {
				saveFileDialog.FilterIndex = saveBoardFilterIndex;
			}

			saveFileDialog.Tag = ""; // ファイル選択ダイアログの表示中
			if (saveFileDialog.ShowDialog() == DialogResult.OK) {
				saveBoardFilterIndex = saveFileDialog.FilterIndex;
				// Filters 1 (KIF) and 2 (BOD) both build a KIF position string; FileOk gives BOD
				// its .bod extension.
				if (saveFileDialog.FilterIndex == 1 ||
						saveFileDialog.FilterIndex == 2) { // 「KIF」「BOD」
					currKifuType = KifuType.KIF;
				} else if (saveFileDialog.FilterIndex == 3) { // 「CSA」
					currKifuType = KifuType.CSA;
				} else if (saveFileDialog.FilterIndex == 4) { // 「柿木式セミコロン」
					currKifuType = KifuType.PSN;
				}

				string boardStr = MakeBoardString(currKifuType, true);
				File.WriteAllText(saveFileDialog.FileName, boardStr, viewPref.SavedFileEncoding);
				openSavePref.SaveInitialDirectory(saveFileDialog, DialogType.SaveGame);
				SetCurrFilePath(saveFileDialog.FileName);
				// Clearing currFilePath right after SetCurrFilePath makes a later Save go to Save
				// As instead of writing the whole game over this position file.
				currFilePath = "";
			}
			saveFileDialog.Tag = null;
		}

		private void saveFileDialog_FileOk(object sender, CancelEventArgs e)
		{
			// Runs before the dialog closes. It forces the extension to match the chosen filter,
			// then asks about overwriting.
			string extension = System.IO.Path.GetExtension(saveFileDialog.FileName);
			string fileNameWithoutExt = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(saveFileDialog.FileName),
					System.IO.Path.GetFileNameWithoutExtension(saveFileDialog.FileName));

			// The dialog's Title tells which command opened it, so every caller must set Title
			// before showing the dialog. The extension test is case-sensitive, so "game.txt" saved
			// as a game with filter 3 becomes "game.csa", and "GAME.KIF" becomes "GAME.kif".
			if (saveFileDialog.Title.Equals(Properties.Resources.SaveGame)) {
				if (saveFileDialog.FilterIndex == 1 && !extension.Equals(".kif")) { // 「KIF」
					saveFileDialog.FileName = fileNameWithoutExt + ".kif";
				} else if (saveFileDialog.FilterIndex == 2 && !extension.Equals(".ki2")) { // 「KI2」
					saveFileDialog.FileName = fileNameWithoutExt + ".ki2";
				} else if (saveFileDialog.FilterIndex == 3 && !extension.Equals(".csa")) { // 「CSA」
					saveFileDialog.FileName = fileNameWithoutExt + ".csa";
				} else if (saveFileDialog.FilterIndex == 4 && !extension.Equals(".psn")) { // 「柿木式セミコロン」
					saveFileDialog.FileName = fileNameWithoutExt + ".psn";
				}
			} else if (saveFileDialog.Title.Equals(Properties.Resources.SavePosition)) {
				if (saveFileDialog.FilterIndex == 1 && !extension.Equals(".kif")) { // 「KIF」
					saveFileDialog.FileName = fileNameWithoutExt + ".kif";
				} else if (saveFileDialog.FilterIndex == 2 && !extension.Equals(".bod")) { // 「BOD」
					saveFileDialog.FileName = fileNameWithoutExt + ".bod";
				} else if (saveFileDialog.FilterIndex == 3 && !extension.Equals(".csa")) { // 「CSA」
					saveFileDialog.FileName = fileNameWithoutExt + ".csa";
				} else if (saveFileDialog.FilterIndex == 4 && !extension.Equals(".psn")) { // 「柿木式セミコロン」
					saveFileDialog.FileName = fileNameWithoutExt + ".psn";
				}
			} else if (saveFileDialog.Title.Equals(Properties.Resources.SaveGameAnalysis)) {
				if (!extension.Equals(".kfk")) {
					saveFileDialog.FileName = fileNameWithoutExt + ".kfk";
				}
			} else if (saveFileDialog.Title.Equals(Properties.Resources.SaveBoardImage) || saveFileDialog.Title.Equals(Properties.Resources.SaveGraphImage)) {
				if (saveFileDialog.FilterIndex == 1 && !extension.Equals(".png")) { // 「PNGファイル」
					saveFileDialog.FileName = fileNameWithoutExt + ".png";
				} else if (saveFileDialog.FilterIndex == 2 && !extension.Equals(".jpg") && !extension.Equals(".jpeg")) { // 「JPEGファイル」
					saveFileDialog.FileName = fileNameWithoutExt + ".jpg";
				}
			}

			// Checked after the rename so the prompt names the file that will really be written.
			// Answering No cancels and keeps the dialog open.
			if (File.Exists(saveFileDialog.FileName)) {
				DialogResult result = MessageBox.Show(String.Format(Properties.Resources.WantToReplace, Path.GetFileName(saveFileDialog.FileName)),
						Properties.Resources.ConfirmSave, MessageBoxButtons.YesNo,
						MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
				if (result == DialogResult.No) {
					e.Cancel = true;
				}
			}
		}

		private void openGameAnalysisToolStripMenuItem_Click(object sender, EventArgs e)
		{
			openFileDialog.Title = Properties.Resources.LoadGameAnalysis;
			openSavePref.SetInitialDirectory(openFileDialog, DialogType.OpenGameAnalysis);
			openFileDialog.Filter = Properties.Resources.OpenAnalysisFileFilter;
			// The analysis filter index is remembered apart from the game filter index.
			openFileDialog.FilterIndex = openAnalysisFilterIndex;

			openFileDialog.Tag = ""; // ファイル選択ダイアログの表示中
			if (openFileDialog.ShowDialog() == DialogResult.OK) {
				openAnalysisFilterIndex = openFileDialog.FilterIndex;

				OpenGameAnalysis(openFileDialog.FileName);
				openSavePref.SaveInitialDirectory(openFileDialog, DialogType.OpenGameAnalysis);
			}
			openFileDialog.Tag = null;
		}

		private void saveGameAnalysisToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Saving needs analysis data whose moves are the same as the main line
			// (kifuInfoList[0].MoveList). Otherwise an error is shown and nothing is written.
			if (!analyzeGameResultForm.HasData()) {
				MessageBox.Show(Properties.Resources.NoAnalysisData,
						Properties.Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			List<Te> moveList = analyzeGameResultForm.GetMoveList();
			if (!MoveUtil.IsMoveListSame(kifuInfoList[0].MoveList, moveList)) {
				MessageBox.Show(Properties.Resources.LinesNotCorrespond,
						Properties.Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			saveFileDialog.Title = Properties.Resources.SaveGameAnalysis;
			openSavePref.SetInitialDirectory(saveFileDialog, DialogType.SaveGameAnalysis);
			saveFileDialog.Filter = Properties.Resources.SaveAnalysisFileFilter;

			saveFileDialog.Tag = ""; // ファイル選択ダイアログの表示中
			if (saveFileDialog.ShowDialog() == DialogResult.OK) {
				SaveGameAnalysis(saveFileDialog.FileName);
				SetCurrFilePath(saveFileDialog.FileName);
				// As with position saves, clearing currFilePath keeps a plain Save from writing
				// game text over the .kfk file.
				currFilePath = "";
				openSavePref.SaveInitialDirectory(saveFileDialog, DialogType.SaveGameAnalysis);
			}
			saveFileDialog.Tag = null;
		}

		private void saveBoardImageToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Title is set before the shared routine runs because FileOk picks the image extension
			// from it.
			saveFileDialog.Title = Properties.Resources.SaveBoardImage;
			SaveBoardOrGraphImage(true);
		}

		private void saveGraphImageToolStripMenuItem_Click(object sender, EventArgs e)
		{
			saveFileDialog.Title = Properties.Resources.SaveGraphImage;
			SaveBoardOrGraphImage(false);
		}

		private void quitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Goes through FormClosing, so the confirmation still applies.
			Close();
		}

		/// <summary>
		/// Labels the two copy items to match viewPref.KifuType. KI2 and PSN2 have their own game
		/// formats but share the KIF and PSN position labels; any other type falls to CSA.
		/// </summary>
		private void SetupEditMenu()
		{
			if (viewPref.KifuType == KifuType.KIF) {
				this.copyKifuToolStripMenuItem.Text = Properties.Resources.CopyGameAsKIF + "(&C)";
				copyBoardToolStripMenuItem.Text = Properties.Resources.CopyPositionAsKIF + "(&K)";
			} else if (viewPref.KifuType == KifuType.KI2) {
				this.copyKifuToolStripMenuItem.Text = Properties.Resources.CopyGameAsKI2 + "(&C)";
				copyBoardToolStripMenuItem.Text = Properties.Resources.CopyPositionAsKIF + "(&K)";
			} else if (viewPref.KifuType == KifuType.PSN) {
				this.copyKifuToolStripMenuItem.Text = Properties.Resources.CopyGameAsPSN + "(&C)";
				copyBoardToolStripMenuItem.Text = Properties.Resources.CopyPositionAsPSN + "(&K)";
			} else if (viewPref.KifuType == KifuType.PSN2) {
				this.copyKifuToolStripMenuItem.Text = Properties.Resources.CopyGameAsPSN2 + "(&C)";
				copyBoardToolStripMenuItem.Text = Properties.Resources.CopyPositionAsPSN + "(&K)";
			} else {
				this.copyKifuToolStripMenuItem.Text = Properties.Resources.CopyGameAsCSA + "(&C)";
				copyBoardToolStripMenuItem.Text = Properties.Resources.CopyPositionAsCSA + "(&K)";
			}
		}

		private void copyKifuToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (IsKomaMovingWithMouse())
				return;

			// Dispatches on the same KifuType branches as SetupEditMenu, so each item does what
			// its label says.
			if (viewPref.KifuType == KifuType.KIF) {
				copyKifuKIFToolStripMenuItem_Click(sender, e);
			} else if (viewPref.KifuType == KifuType.KI2) {
				copyKifuKI2ToolStripMenuItem_Click(sender, e);
			} else if (viewPref.KifuType == KifuType.PSN) {
				copyKifuPSNToolStripMenuItem_Click(sender, e);
			} else if (viewPref.KifuType == KifuType.PSN2) {
				copyKifuPSN2ToolStripMenuItem_Click(sender, e);
			} else {
				copyKifuCSAToolStripMenuItem_Click(sender, e);
			}
		}

		private void copyKifuCSAToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Clipboard.SetText(MakeKifuString(KifuType.CSA));
		}

		private void copyKifuKIFToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The Current variants below differ from their plain versions only in the third
			// argument, which is true.
			Clipboard.SetText(MakeKifuString(KifuType.KIF, false, false, false));
		}

		private void copyKifuKIFCurrentToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Clipboard.SetText(MakeKifuString(KifuType.KIF, false, true, false));
		}

		private void copyKifuKI2ToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Clipboard.SetText(MakeKifuString(KifuType.KI2));
		}

		private void copyKifuPSNToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Clipboard.SetText(MakeKifuString(KifuType.PSN));
		}

		private void copyKifuPSNCurrentToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Clipboard.SetText(MakeKifuString(KifuType.PSN, false, true, false));
		}

		private void copyKifuPSN2ToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Clipboard.SetText(MakeKifuString(KifuType.PSN2));
		}

		private void copyBoardToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Position copy has three targets. KI2 uses KIF, PSN2 uses PSN, and everything else
			// uses CSA.
			if (viewPref.KifuType == KifuType.KIF || viewPref.KifuType == KifuType.KI2) {
				copyBoardKIFToolStripMenuItem_Click(sender, e);
			} else if (viewPref.KifuType == KifuType.PSN || viewPref.KifuType == KifuType.PSN2) {
				copyBoardPSNToolStripMenuItem_Click(sender, e);
			} else {
				copyBoardCSAToolStripMenuItem_Click(sender, e);
			}
		}

		private void copyBoardCSAToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Clipboard.SetText(MakeBoardString(KifuType.CSA));
		}

		private void copyBoardKIFToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Clipboard.SetText(MakeBoardString(KifuType.KIF));
		}

		private void copyBoardPSNToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Clipboard.SetText(MakeBoardString(KifuType.PSN));
		}

		private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (IsKomaMovingWithMouse())
				return;

			// Beeps and does nothing when the clipboard holds no text.
			if (!Clipboard.ContainsText()) {
				SystemSounds.Beep.Play();
				return;
			}

			string kifuStr = Clipboard.GetText();
			OpenKifuString(kifuStr);

			// コメント中に探索スコアがあればチャート作成
			if (viewPref.MakeGraphFromComment) {
				string scoreListStr = GetScoreListStrInComment();
				if (kyokumenList.Count > 0 && !String.IsNullOrEmpty(scoreListStr)) {
					graphControl.ShowGraph(kyokumenList[0].Turn, moveList, scoreListStr, true);
				}
			}
			// コメント中の読み筋変更
			if (viewPref.ConvertPvFormatInComment) {
				ConvertCSAPvInComment();
			}
		}

		private void copyBoardImageToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The copy items pass null as the path with PNG format to the same routine used for
			// saving images.
			SaveOrCopyBoardImage(null, ImageFormat.Png);
		}

		private void copyGraphImageToolStripMenuItem_Click(object sender, EventArgs e)
		{
			SaveOrCopyGraphImage(null, ImageFormat.Png);
		}
	}
}
