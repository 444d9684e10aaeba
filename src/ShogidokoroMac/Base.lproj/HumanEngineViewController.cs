/*
 * Drives a settings box that chooses whether one side is played by a human, named in a text field,
 * or by an engine picked from a shared engine list. Init must run before the view appears, because
 * ViewWillAppear reads the stored preference and list once to fill the controls, and Adopt writes
 * the controls back into that same HumanEngine object. The configure button starts the selected
 * engine as a child process and sends "usi". GetDataFromTask and ReceiveFromTask then collect its
 * id and option lines until "usiok", show a modal option window and send "quit". Engines whose
 * files are missing are dropped from the popup and, without a deletion callback, from the list
 * too.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Foundation;
using AppKit;

using ShogidokoroPortable;

namespace ShogidokoroMac.Base.lproj
{
    [Register("HumanEngineViewController")]
    public class HumanEngineViewController : NSViewController
    {
        private String boxName;
        private HumanEngine humanEnginePref;
        private List<Engine> engineList;
        private NSTask task;
        private TaskBuffer taskBuffer;
        private HumanEngineChangedDelegate changedDelegate;
        private EngineDeletedDelegate deletedDelegate;

        /// <summary>
        /// Makes the setup in ViewWillAppear run only on the first appearance.
        /// </summary>
        private bool firstAppear = true;
        /// <summary>
        /// Last radio button handled, so a repeat click on the same button neither reconfigures the
        /// controls nor calls changedDelegate again; it starts null, so the first call from
        /// ViewWillAppear always goes through.
        /// </summary>
        private NSButton checkedRadioButton;

        /// <summary>
        /// Option lines gathered between "usi" and "usiok"; cleared on each configure click
        /// together with the id fields below.
        /// </summary>
        private List<String> optionStrList = new List<String>();
        private String usiEngineName = "";
        private String usiAuthor = "";

        public HumanEngineViewController (IntPtr handle) : base (handle)
        {	
        }	

        /// <summary>
        /// Stores references only; the preference and list are the caller's objects, so Adopt and
        /// DeleteEngine change them in place.
        /// </summary>
        public void Init(String bName, HumanEngine pref, List<Engine> list, HumanEngineChangedDelegate changed, EngineDeletedDelegate deleted)
        {
            this.boxName = bName;
            this.humanEnginePref = pref;
            this.engineList = list;
            this.changedDelegate = changed;
            this.deletedDelegate = deleted;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Later appearances return early so choices the user already made are not overwritten
            // by the stored preference.
            if (firstAppear)
            {
                firstAppear = false;
            }
            else
            {
                return;
            }

            nameTextField.Delegate = new TextFieldDelegate(nameTextField, null);
            boxLabel.StringValue = boxName;

            // The name field is hidden for the side labelled ThisSidePlayer;
            // radioButtons_CheckedChanged then keeps it disabled, because it enables the field
            // only when it is visible.
            if (boxLabel.StringValue.Equals(Properties.Resources.ThisSidePlayer))
            {
                nameLabel.Hidden = true;
                nameTextField.Hidden = true;
            }
            else
            {
                nameTextField.StringValue = humanEnginePref.HumanName;
            }

            // Human is forced when the list is empty, even if the preference says engine, because
            // no engine could be picked.
            if (humanEnginePref.PlayerType == PlayerType.Human || engineList.Count == 0)
            {
                humanRadioButton.State = NSCellStateValue.On;
                radioButtons_CheckedChanged(humanRadioButton);
            }
            else
            {
                engineRadioButton.State = NSCellStateValue.On;
                radioButtons_CheckedChanged(engineRadioButton);
            }

            if (engineList.Count > 0)
            {
                // Popup indexes are used directly as engineList indexes throughout this class, so
                // the popup must list the engines in list order.
                PopUpButtonUtil.SetupEnginePopUpButton(enginePopUpButton, engineList, humanEnginePref.Engine.Path, humanEnginePref.Engine.Suffix);
            }
            else
            {
                engineRadioButton.Enabled = false;
            }
        }

        public void Adopt()
        {
            // Only the active mode's field is written: in human mode the stored Engine is kept,
            // and in engine mode the stored name is kept.
            humanEnginePref.PlayerType = (humanRadioButton.State == NSCellStateValue.On ? PlayerType.Human : PlayerType.Engine);

            if (humanEnginePref.PlayerType == PlayerType.Human)
            {
                humanEnginePref.HumanName = nameTextField.StringValue;
            }
            else
            {
                humanEnginePref.Engine = engineList[(int)enginePopUpButton.IndexOfSelectedItem];
            }
        }

        public bool IsEngineSelected()
        {
            return (engineRadioButton.State == NSCellStateValue.On);
        }

        /// <summary>
        /// Human mode counts as valid; otherwise the selected engine's executable must exist on
        /// disk.
        /// </summary>
        public bool ExistCurrentEngine()
        {
            if (humanRadioButton.State == NSCellStateValue.On)
            {
                return true;
            }

            Engine engine = engineList[(int)enginePopUpButton.IndexOfSelectedItem];

            return File.Exists(engine.Path);
        }

        /// <summary>
        /// Returns -1 for human mode, which DeleteEngine treats as "nothing to delete".
        /// </summary>
        public int GetCurrentEngineIndex()
        {
            if (humanRadioButton.State == NSCellStateValue.On)
            {
                return -1;
            }
            else
            {
                return (int)enginePopUpButton.IndexOfSelectedItem;
            }
        }

        /// <summary>
        /// With deleteFromList false, only the popup item is removed and the list is left to the
        /// caller; removing the popup's last item switches to human mode and disables the engine
        /// radio button.
        /// </summary>
        public void DeleteEngine(int index, bool deleteFromList)
        {
            if (index < 0)
            {
                return;
            }

            if (deleteFromList)
            {
                Engine engine = engineList[index];
                String text = String.Format(Properties.Resources.EngineNotExist, engine.NameWithSuffix);
                AlertUtil.ShowStop(Properties.Resources.Stop, text);

                engineList.RemoveAt(index);
            }

            enginePopUpButton.RemoveItem(index);

            if (enginePopUpButton.ItemCount == 0)
            {
                humanRadioButton.State = NSCellStateValue.On;
                radioButtons_CheckedChanged(humanRadioButton);
                engineRadioButton.Enabled = false;
            }
        }

        [Export("GetDataFromTask:")]
        private void GetDataFromTask(NSNotification notification)
        {
            if (task == null)
            {
                return;
            }

            // Once the process has ended, notifications for it are detached through TaskUtil and
            // no more output is read.
            if (!task.IsRunning)
            {
                TaskUtil.RemoveTask(task, this);
                return;
            }

            String receivedStr;
            // GetString reports whether text is ready; one chunk can hold several lines, so "id
            // name A\nusiok\n" gives two ReceiveFromTask calls, and empty lines are dropped.
            if (taskBuffer.GetString(notification, out receivedStr))
            {
                String[] splitted = receivedStr.Split(new String[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

                foreach (String line in splitted)
                {
                    ReceiveFromTask(line);
                }
            }
        }

        private void ReceiveFromTask(String line)
        {
            DebugUtil.AppendLogText("<C:" + line);

            if (line.StartsWith("id name "))
            {
                // エンジン名を保存する
                usiEngineName = line.Substring("id name ".Length);
            }
            else if (line.StartsWith("id author "))
            {
                // 作者名を保存する
                usiAuthor = line.Substring("id author ".Length);
            }
            else if (line.StartsWith("option "))
            {
                // オプションの場合は、一時リストに保存する
                optionStrList.Add(line);
            }
            else if (line.Equals("usiok"))
            {
                // オプション取得の完了後の処理
                Engine engine = engineList[(int)enginePopUpButton.IndexOfSelectedItem];
                // The engine is whichever popup item is selected when "usiok" arrives, and its
                // options are built from every collected option line.
                List<USIOption> optionList = engine.MakeOptionList(optionStrList);

                // USIオプション画面表示
                using (NSWindowController wc = StoryboardUtil.GetWindowController("USIOption"))
                {
                    NSWindow window = wc.Window;
                    ((USIOptionViewController)window.ContentViewController).Init(optionList, task, engine);
                    // RunModalForWindow blocks until the modal session ends, so the name, author
                    // and quit steps below run only after the option window is finished.
                    NSApplication.SharedApplication.RunModalForWindow(window);
                    window.Close();
                }

                // The name reported by the engine replaces the stored one, and the popup title is
                // refreshed so it shows the new NameWithSuffix.
                if (!usiEngineName.Equals(engine.Name))
                {
                    engine.Name = usiEngineName;
                    enginePopUpButton.ItemAtIndex(enginePopUpButton.IndexOfSelectedItem).Title = engine.NameWithSuffix;
                }

                if (!usiAuthor.Equals(engine.Author))
                {
                    engine.Author = usiAuthor;
                }

                // The process may already have exited while the modal window was open, so "quit"
                // is sent only to a running task.
                if (task != null && task.IsRunning)
                {
                    TaskUtil.SendToEngine(task, "quit");
                }

                // Re-enables the button that configureButton_Click disabled when the engine was
                // started.
                configureButton.Enabled = true;
            }
        }

        /// <summary>
        /// Detaches notifications, terminates the process and waits for it to exit; any exception
        /// is swallowed so callers can always go on.
        /// </summary>
        public void KillProcessIfAlive()
        {
            try
            {
                if (task != null && task.IsRunning)
                {
                    TaskUtil.RemoveTask(task, this);
                    task.Terminate();
                    task.WaitUntilExit();
                }
            }
            catch (Exception)
            {
            }
        }

        [Outlet]
        private NSTextField boxLabel { get; set; }

        [Outlet]
        private NSButton configureButton { get; set; }

        [Outlet]
        private NSPopUpButton enginePopUpButton { get; set; }

        [Outlet]
        private NSButton engineRadioButton { get; set; }

        [Outlet]
        private NSButton humanRadioButton { get; set; }

        [Outlet]
        private NSTextField nameLabel { get; set; }

        [Outlet]
        private NSTextField nameTextField { get; set; }

        [Action("configureButton_Click:")]
        private void configureButton_Click(NSObject sender)
        {
            int index = (int)enginePopUpButton.IndexOfSelectedItem;
            Engine engine = engineList[index];

            // A missing executable takes the deletion path: the list entry is removed here only
            // when no callback exists, otherwise the callback gets the index.
            if (!File.Exists(engine.Path))
            {
                DeleteEngine(index, deletedDelegate == null);

                if (deletedDelegate != null)
                {
                    deletedDelegate(this, index);
                }
                return;
            }

            // Clears results of any earlier run so they do not mix with this engine's reply.
            usiEngineName = "";
            usiAuthor = "";
            optionStrList.Clear();
            // Disabled so a second engine cannot be launched while this one is being queried;
            // re-enabled on launch failure or after "usiok".
            configureButton.Enabled = false;

            // StartTask replaces the task field through ref and routes output notifications to the
            // "GetDataFromTask:" export.
            if (TaskUtil.StartTask(ref task, engine.Path, this, "GetDataFromTask:"))
            {
                taskBuffer = new TaskBuffer(task);
                TaskUtil.SendToEngine(task, "usi");
            }
            else
            {
                configureButton.Enabled = true;
            }
        }

        [Action("radioButtons_CheckedChanged:")]
        private void radioButtons_CheckedChanged(NSButton sender)
        {
            if (sender == checkedRadioButton)
            {
                return;
            }

            if (sender == humanRadioButton)
            {
                // The name field is enabled only when visible, so it stays off for the
                // ThisSidePlayer box.
                nameTextField.Enabled = !nameTextField.Hidden;
                enginePopUpButton.Enabled = false;
                configureButton.Enabled = false;
                // changedDelegate fires on every real switch, including the first one made from
                // ViewWillAppear.
                changedDelegate();
            }
            else if (sender == engineRadioButton)
            {
                nameTextField.Enabled = false;
                enginePopUpButton.Enabled = true;
                configureButton.Enabled = true;
                changedDelegate();
            }

            checkedRadioButton = sender;
        }

        /// <summary>
        /// Disposes each outlet and clears its property; the null checks skip outlets that were
        /// never connected or are already released.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (nameLabel != null)
            {
                nameLabel.Dispose();
                nameLabel = null;
            }

            if (boxLabel != null)
            {
                boxLabel.Dispose();
                boxLabel = null;
            }

            if (enginePopUpButton != null)
            {
                enginePopUpButton.Dispose();
                enginePopUpButton = null;
            }

            if (engineRadioButton != null)
            {
                engineRadioButton.Dispose();
                engineRadioButton = null;
            }

            if (humanRadioButton != null)
            {
                humanRadioButton.Dispose();
                humanRadioButton = null;
            }

            if (nameTextField != null)
            {
                nameTextField.Dispose();
                nameTextField = null;
            }

            if (configureButton != null)
            {
                configureButton.Dispose();
                configureButton = null;
            }
        }
    }
}
