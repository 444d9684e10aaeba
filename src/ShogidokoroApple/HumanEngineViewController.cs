/*
 * Lets the user pick, for one player slot, either a human with a name or an engine from a shared
 * engine list. Init must run before the view first appears, since ViewWillAppear fills the
 * controls once from the HumanEngine preference and Adopt later writes the chosen values back into
 * it. The configure button starts the selected engine as a process and sends "usi". Output arrives
 * through GetDataFromTask notifications and is parsed by ReceiveFromTask, which on "usiok" shows a
 * modal option dialog, updates the engine's name and author, and sends "quit". Engines whose file
 * is gone are dropped through DeleteEngine, either here or by the owner through deletedDelegate.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Foundation;
using AppKit;

namespace ShogidokoroApple {
    public partial class HumanEngineViewController : NSViewController {
        /// <summary>
        /// Lets ViewWillAppear set up the controls only on the first appearance, so later
        /// appearances keep what the user changed.
        /// </summary>
        private bool firstAppear = true;
        private string boxName;
        private HumanEngine humanEnginePref;
        private List<Engine> engineList;
        private NSTask task;
        private TaskBuffer taskBuffer;
        /// <summary>
        /// Holds the "option" lines received between sending "usi" and getting "usiok"; it is
        /// cleared on every configure click.
        /// </summary>
        private List<string> optionStrList = new List<string>();
        private string usiEngineName = "";
        private string usiAuthor = "";
        private HumanEngineChangedDelegate changedDelegate;
        private EngineDeletedDelegate deletedDelegate;
        /// <summary>
        /// The radio button last handled, so a repeated event for the same button does not call
        /// changedDelegate again; it starts null, so the first call always runs.
        /// </summary>
        private NSButton checkedRadioButton;

        public HumanEngineViewController(IntPtr handle) : base (handle) {
        }

        /// <summary>
        /// Every field set here is read by ViewWillAppear, so this must come first; engineList is
        /// the caller's list, and DeleteEngine may remove items from it.
        /// </summary>
        public void Init(string bName, HumanEngine pref, List<Engine> list,
                         HumanEngineChangedDelegate changed, EngineDeletedDelegate deleted) {
            boxName = bName;
            humanEnginePref = pref;
            engineList = list;
            changedDelegate = changed;
            deletedDelegate = deleted;
        }

        public override void ViewWillAppear() {
            base.ViewWillAppear();

            if (firstAppear) {
                firstAppear = false;
            } else {
                return;
            }

            // テキストフィールドは右クリックメニューが作用するように，委譲が必要
            nameTextField.Delegate = new TextFieldDelegate(nameTextField);

            boxLabel.StringValue = boxName;

            if (boxLabel.StringValue.Equals(Properties.Resources.ThisSidePlayer)) {
                nameLabel.Hidden = true;
                nameTextField.Hidden = true;
            } else {
                nameTextField.StringValue = humanEnginePref.HumanName;
            }

            // Human is chosen when the preference says so or when there are no engines, so the
            // engine radio is never on with nothing to select; the handler is called by hand so
            // the enable states and changedDelegate follow.
            if ((humanEnginePref.PlayerType == PlayerType.Human) || (engineList.Count == 0)) {
                humanRadioButton.State = NSCellStateValue.On;
                radioButtons_CheckedChanged(humanRadioButton);
            } else {
                engineRadioButton.State = NSCellStateValue.On;
                radioButtons_CheckedChanged(engineRadioButton);
            }

            if (engineList.Count > 0) {
                PopUpButtonUtil.SetupEnginePopUpButton(enginePopUpButton, engineList,
                                                       humanEnginePref.Engine.Path, humanEnginePref.Engine.Suffix);
            } else {
                engineRadioButton.Enabled = false;
            }
        }

        /// <summary>
        /// Only the field that matches the chosen type is written: choosing human keeps the old
        /// Engine, and choosing an engine keeps the old HumanName.
        /// </summary>
        public void Adopt() {
            humanEnginePref.PlayerType = humanRadioButton.State == NSCellStateValue.On ?
                PlayerType.Human : PlayerType.Engine;
            if (humanEnginePref.PlayerType == PlayerType.Human) {
                humanEnginePref.HumanName = nameTextField.StringValue;
            } else {
                humanEnginePref.Engine = engineList[(int)enginePopUpButton.IndexOfSelectedItem];
            }
        }

        public bool IsEngineSelected() {
            return engineRadioButton.State == NSCellStateValue.On;
        }

        public bool ExistCurrentEngine() {
            if (humanRadioButton.State == NSCellStateValue.On) {
                return true;
            } else {
                // A human always counts as present; an engine counts only if its file exists at
                // Path.
                return File.Exists(engineList[(int)enginePopUpButton.IndexOfSelectedItem].Path);
            }
        }

        /// <summary>
        /// 現時点で選択中の将棋エンジンのインデックスを返す．
        /// （もし選択されてなければ-1）
        /// </summary>
        public int GetCurrentEngineIndex() {
            if (humanRadioButton.State == NSCellStateValue.On) {
                return -1;
            } else {
                return (int)enginePopUpButton.IndexOfSelectedItem;
            }
        }

        /// <summary>
        /// An index below zero, such as the -1 that GetCurrentEngineIndex returns for a human, does
        /// nothing. With deleteFromList the user is alerted and the engine leaves engineList;
        /// without it only the popup item goes. An empty popup switches back to human and disables
        /// the engine radio.
        /// </summary>
        public void DeleteEngine(int index, bool deleteFromList) {
            if (index < 0) {
                return;
            }
            if (deleteFromList) {
                Engine engine = engineList[index];
                string message = string.Format(Properties.Resources.EngineNotExist, engine.NameWithSuffix);
                AlertUtil.ShowStop(Properties.Resources.Stop, message);
                engineList.RemoveAt(index);
            }

            enginePopUpButton.RemoveItem(index);
            if (enginePopUpButton.ItemCount == 0) {
                humanRadioButton.State = NSCellStateValue.On;
                radioButtons_CheckedChanged(humanRadioButton);
                engineRadioButton.Enabled = false;
            }
        }

        /// <summary>
        /// The Export name matches the selector passed to TaskUtil.StartTask, which is how
        /// notifications reach this method; once the process has stopped, the task is removed and
        /// its data ignored.
        /// </summary>
        [Export("GetDataFromTask:")]
        private void GetDataFromTask(NSNotification notification) {
            if (task == null) {
                return;
            }
            if (!task.IsRunning) {
                TaskUtil.RemoveTask(task, this);
                return;
            }

            if (taskBuffer.GetString(notification, out string bufferStr)) {
                // One chunk may hold several lines; each non-empty line is handled in order.
                string[] strArray = bufferStr.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string str in strArray) {
                    ReceiveFromTask(str);
                }
            }
        }

        /// <summary>
        /// Parses the USI handshake; for example "id name Foo" sets usiEngineName to "Foo", and
        /// "usiok" ends the collection.
        /// </summary>
        private void ReceiveFromTask(string line) {
            DebugUtil.AppendLogText("<C:" + line);

            if (line.StartsWith("id name ")) {
                usiEngineName = line.Substring("id name ".Length);
            } else if (line.StartsWith("id author ")) {
                usiAuthor = line.Substring("id author ".Length);
            } else if (line.StartsWith("option ")) {
                optionStrList.Add(line);
            } else if (line.Equals("usiok")) {
                // オプション設定画面を表示して値を設定．
                Engine engine = engineList[(int)enginePopUpButton.IndexOfSelectedItem];
                List<USIOption> optionList = engine.MakeOptionList(optionStrList);
                // RunModalForWindow blocks until the dialog ends its modal session; the window is
                // then closed and the controller disposed by using.
                using (NSWindowController controller = StoryboardUtil.GetWindowController("USIOption")) {
                    NSWindow window = controller.Window;
                    USIOptionViewController viewController = window.ContentViewController as USIOptionViewController;
                    viewController.Init(optionList, task, engine);
                    NSApplication.SharedApplication.RunModalForWindow(window);
                    window.Close();
                }

                // The popup title is rebuilt from NameWithSuffix so the list shows the name the
                // engine reported.
                if (!usiEngineName.Equals(engine.Name)) {
                    engine.Name = usiEngineName;
                    enginePopUpButton.ItemAtIndex(enginePopUpButton.IndexOfSelectedItem).Title = engine.NameWithSuffix;
                }

                if (!usiAuthor.Equals(engine.Author)) {
                    engine.Author = usiAuthor;
                }

                // applyとokのときにsetoptionを送る．cancelでは送らない．
                // Task側はisreadyを送らない．

                // まずusiok受信の時点でメインタスクに対してquitを送って
                // task終了を伝えておく．
                if ((task != null) && task.IsRunning) {
                    TaskUtil.SendToEngine(task, "quit");
                }

                // Re-enables the button that configureButton_Click disabled, allowing another run.
                configureButton.Enabled = true;
            }
        }

        // アプリ終了時にエンジンプロセスが生きていた時に強制的に終了．
        public void KillProcessIfAlive() {
            // Any exception is swallowed so this cleanup never throws to the caller.
            try {
                if (task != null && task.IsRunning) {
                    TaskUtil.RemoveTask(task, this);
                    task.Terminate();
                    task.WaitUntilExit();
                }
            }
            catch (Exception) {
            }
        }

        partial void radioButtons_CheckedChanged(NSButton sender) {
            if (sender == checkedRadioButton) {
                return;
            }
            if (sender == humanRadioButton) {
                // The name field is enabled only when visible, so the hidden this-side field stays
                // disabled.
                nameTextField.Enabled = !nameTextField.Hidden;
                enginePopUpButton.Enabled = false;
                configureButton.Enabled = false;
                changedDelegate();
            } else if (sender == engineRadioButton) {
                nameTextField.Enabled = false;
                enginePopUpButton.Enabled = true;
                configureButton.Enabled = true;
                changedDelegate();
            }
            checkedRadioButton = sender;
        }

        partial void configureButton_Click(NSObject sender) {
            int selectedIndex = (int)enginePopUpButton.IndexOfSelectedItem;
            Engine engine = engineList[selectedIndex];
            // A missing file removes the engine. With no deletedDelegate this controller alerts
            // and removes it from the list itself; otherwise only the popup item goes and the
            // owner is told the index.
            if (!File.Exists(engine.Path)) {
                DeleteEngine(selectedIndex, deletedDelegate == null);
                deletedDelegate?.Invoke(this, selectedIndex);
                return;
            }

            // Clears values from an earlier run so a new handshake starts fresh.
            usiEngineName = "";
            usiAuthor = "";
            optionStrList.Clear();
            // Stays disabled until "usiok" arrives or the start fails, which prevents a second
            // process from being started meanwhile.
            configureButton.Enabled = false;

            // StartTask sets task by ref; on success a TaskBuffer is bound to it before "usi" is
            // sent, since GetDataFromTask reads through that buffer.
            if (TaskUtil.StartTask(ref task, engine.Path, this, "GetDataFromTask:")) {
                taskBuffer = new TaskBuffer(task);
                TaskUtil.SendToEngine(task, "usi");
            } else {
                configureButton.Enabled = true;
            }
        }
    }

    /// <summary>
    /// Preference for one player slot: the default constructor gives a human with an empty name and
    /// a new Engine, and the other constructor gives the passed engine.
    /// </summary>
    public class HumanEngine {
        public PlayerType PlayerType {
            get; set;
        }
        public string HumanName {
            get; set;
        }
        public Engine Engine {
            get; set;
        }

        public HumanEngine() {
            PlayerType = PlayerType.Human;
            HumanName = "";
            Engine = new Engine();
        }

        public HumanEngine(Engine engine) {
            PlayerType = PlayerType.Engine;
            HumanName = "";
            Engine = engine;
        }
    }
}
