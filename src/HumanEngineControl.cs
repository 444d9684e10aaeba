/*
 * A user control that sets one side of a game to either a human player or an engine, reading a
 * HumanEngine preference and a shared engine list and writing the choice back in Adopt. The two
 * radio buttons switch which inputs are enabled and call changedDelegate each time one becomes
 * checked. The configure button starts the selected engine, sends "usi", gathers its reply lines
 * on the control's thread, and on "usiok" shows the option dialog, stores the reported name and
 * author, then sends "quit". If the engine file is missing, the engine is removed instead and
 * deletedDelegate is told.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Shogidokoro.Properties;

namespace Shogidokoro
{
	public partial class HumanEngineControl : UserControl
	{
		#region コール
		/// <summary>
		/// Engine output lines go through this signature and Control.Invoke, so ReceiveFromProcess
		/// runs on the control's own thread.
		/// </summary>
		private delegate void ReceiveFromProcessDelegate(string line);
		#endregion

		#region メンバ変数
		private HumanEngine humanEnginePref;		// 人/エンジンの情報(1つ)
		/// <summary>
		/// The caller's list object is held, so RemoveAt in DeleteEngine and the name and author
		/// updates are seen by the caller too.
		/// </summary>
		private List<Engine> engineList;			// エンジンのリスト(先手/後手共通)
		/// <summary>
		/// These three are filled by ReceiveFromProcess between "usi" and "usiok", and cleared
		/// before each launch.
		/// </summary>
		private List<string> optionStrList = new List<string>();
		private string usiEngineName = "";
		private string usiAuthor = "";
		/// <summary>
		/// Set through the ref argument of ProcessUtil.StartProcess and kept for sending "quit" or
		/// for KillProcessIfAlive.
		/// </summary>
		private Process process = null;

		private HumanEngineChangedDelegate changedDelegate;
		private EngineDeletedDelegate deletedDelegate;
		#endregion

		#region コンストラクタ
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public HumanEngineControl(string groupBoxName, HumanEngine pref, List<Engine> list,
			HumanEngineChangedDelegate changed, EngineDeletedDelegate deleted)
		{
			// Controls must exist before SetupForm, which compares groupBox.Text and shows or
			// hides them.
			InitializeComponent();

			// グループボックス名
			this.groupBox.Text = groupBoxName;
			// プレイヤー情報(エンジンかそうでないか)
			humanEnginePref = pref;
			// エンジンリスト
			engineList = list;
			// 選択が変わったとき呼び出すデリゲート
			changedDelegate = changed;
			// 削除したとき呼び出すデリゲート
			deletedDelegate = deleted;

			SetupForm();
		}
		#endregion

		#region フォーム初期化
		/// <summary>
		/// フォーム初期化
		/// </summary>
		private void SetupForm()
		{
			// 人
			if (groupBox.Text.Equals(Resources.ThisSidePlayer))
			{
				// 自分側であれば名前欄を隠す
				nameLabel.Hide();
				nameTextBox.Hide();
			}
			else
			{
				// 人の名前
				nameTextBox.Text = humanEnginePref.HumanName;
			}

			// ラジオボタンを決める
			if (humanEnginePref.PlayerType == PlayerType.Human || engineList.Count == 0)
			{
				// Setting Checked raises CheckedChanged, so the enable states are applied and
				// changedDelegate is called during construction.
				humanRadioButton.Checked = true;
			}
			else
			{
				engineRadioButton.Checked = true;
			}

			if (engineList.Count > 0)
			{
				// コンボボックス更新
				ComboBoxUtil.SetupEngineComboBox(engineComboBox, engineList,
					humanEnginePref.Engine.Path);
			}
			else
			{
				// エンジンがなければ選択不可
				this.engineRadioButton.Enabled = false;
			}
		}
		#endregion

		#region データ採用
		/// <summary>
		/// データ採用
		/// </summary>
		public void Adopt()
		{
			humanEnginePref.PlayerType = humanRadioButton.Checked ? PlayerType.Human : PlayerType.Engine;
			if (humanEnginePref.PlayerType == PlayerType.Human)
			{
				humanEnginePref.HumanName = nameTextBox.Text;
			}
			else
			{
				// The combo index is used directly as a list index, so combo items and engineList
				// must keep the same positions.
				humanEnginePref.Engine = engineList[engineComboBox.SelectedIndex];
			}
		}
		#endregion

		#region エンジン確認
		/// <summary>
		/// エンジンが選択されているかどうか
		/// </summary>
		public bool IsEngineSelected()
		{
			return engineRadioButton.Checked;
		}

		/// <summary>
		/// 存在確認
		/// </summary>
		public bool ExistCurrentEngine()
		{
			if (humanRadioButton.Checked)
			{
				return true;
			}

			return File.Exists(engineList[engineComboBox.SelectedIndex].Path);
		}

		/// <summary>
		/// 現在のエンジンのインデックス取得
		/// </summary>
		public int GetCurrentEngineIndex()
		{
			// 人ならば
			if (humanRadioButton.Checked)
			{
				// -1 marks a human player; DeleteEngine ignores negative indexes.
				return -1;
			}

			// エンジンならば
			return engineComboBox.SelectedIndex;
		}

		/// <summary>
		/// エンジンを削除する
		/// </summary>
		/// <param name="index">インデックス</param>
		/// <param name="deleteFromList">リストから削除するかどうか</param>
		public void DeleteEngine(int index, bool deleteFromList)
		{
			if (index < 0)
			{
				return;
			}

			// リストから削除
			if (deleteFromList)
			{
				Engine engine = engineList[index];
				// The message is shown only when the engine is removed from the list here.
				MessageBox.Show(string.Format(Resources.EngineNotExist, engine.NameWithSuffix),
					Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);
				engineList.RemoveAt(index);
			}

			// The combo item is removed in both cases, keeping positions in step with the list
			// when the caller removes the list entry.
			engineComboBox.Items.RemoveAt(index);
			if (engineComboBox.Items.Count > 0)
			{
				// エンジンコンボボックスのインデックスが-1ならば0にして再セット
				if (engineComboBox.SelectedIndex == -1)
				{
					// Removing the selected item can leave nothing selected, for example deleting
					// item 2 while item 2 was selected, so the first item is selected.
					engineComboBox.SelectedIndex = 0;
				}
			}
			else
			{
				// 1つのインデックスも存在しない
				humanRadioButton.Checked = true;

				// エンジンは選択不可
				this.engineRadioButton.Enabled = false;
			}
		}
		#endregion

		#region ラジオボタン操作
		/// <summary>
		/// 人ラジオボタン操作
		/// </summary>
		private void humanRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if (humanRadioButton.Checked)
			{
				// A name box hidden for this side stays disabled.
				nameTextBox.Enabled = nameTextBox.Visible;
				engineComboBox.Enabled = false;
				configureButton.Enabled = false;
				changedDelegate();
			}
		}

		/// <summary>
		/// エンジンラジオボタン操作
		/// </summary>
		private void engineRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			if (engineRadioButton.Checked)
			{
				nameTextBox.Enabled = false;
				engineComboBox.Enabled = true;
				configureButton.Enabled = true;
				changedDelegate();
			}
		}
		#endregion

		#region 設定ボタン
		/// <summary>
		/// 設定ボタン
		/// </summary>
		private void configureButton_Click(object sender, EventArgs e)
		{
			int index = engineComboBox.SelectedIndex;

			Engine engine = engineList[index];
			if (!File.Exists(engine.Path))
			{
				// エンジンがディスク上に存在しない
				// 削除してリストを更新
				DeleteEngine(index, deletedDelegate == null);

				// メインウィンドウに知らせる
				deletedDelegate?.Invoke(this, index);
				return;
			}

			// USIエンジン名と作者名をクリア
			usiEngineName = "";
			usiAuthor = "";
			optionStrList.Clear();

			// 設定ボタンを無効にする
			configureButton.Enabled = false;

			// 将棋エンジンを子プロセスとして起動する
			if (ProcessUtil.StartProcess(
				ref process, engine.Path, (s, ea) =>
				{
					if (!string.IsNullOrEmpty(ea.Data))
					{
						// Invoke waits until ReceiveFromProcess returns, so further output waits
						// while the option dialog is open.
						this.Invoke((ReceiveFromProcessDelegate)ReceiveFromProcess, ea.Data);
					}
				}))
			{
				// usiコマンドを送る
				ProcessUtil.SendToEngine(process, "usi");
			}
			else
			{
				// エンジンを起動できなかった場合
				// 設定ボタンを有効にする
				configureButton.Enabled = true;
			}
		}

		/// <summary>
		/// 子プロセスからの受信
		/// </summary>
		/// <param name="line"></param>
		private void ReceiveFromProcess(string line)
		{
			DebugFormUtil.AppendLogText("<C:" + line);
			if (line.StartsWith("id name "))
			{
				// 名前
				usiEngineName = line.Substring("id name ".Length);
			}
			else if (line.StartsWith("id author "))
			{
				// 作者
				usiAuthor = line.Substring("id author ".Length);
			}
			else if (line.StartsWith("option "))
			{
				// オプション
				optionStrList.Add(line);
			}
			else if (line.Equals("usiok"))
			{
				// エンジンの設定
				Engine engine = engineList[engineComboBox.SelectedIndex];
				using (var dialog = new USIOptionForm(engine.MakeOptionList(optionStrList), process, engine))
				{
					dialog.ShowDialog();
				}

				// 名前と作者情報をエンジンにセット
				if (!usiEngineName.Equals(engine.Name))
				{
					engine.Name = usiEngineName;
					// Updates the combo text at the same position to the new name.
					engineComboBox.Items[engineComboBox.SelectedIndex] = engine.NameWithSuffix;
				}
				if (!usiAuthor.Equals(engine.Author))
				{
					engine.Author = usiAuthor;
				}

				// エンジンプロセス終了
				if (process != null && !process.HasExited)
				{
					// Sent only if the process is still running; its exit is not awaited.
					ProcessUtil.SendToEngine(process, "quit");
				}

				// 設定ボタンを有効に戻す
				configureButton.Enabled = true;
			}
		}
		#endregion

		#region プロセス
		/// <summary>
		/// プロセスがあれば殺す
		/// </summary>
		public void KillProcessIfAlive()
		{
			// Any exception from Kill, such as a process that exits between the check and the
			// call, is ignored.
			try
			{
				if (process != null && !process.HasExited)
				{
					process.Kill();
				}
			}
			catch (Exception)
			{
				// 落ちても知らない
			}
		}
		#endregion

		#region 資源解放
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion
	}
}
