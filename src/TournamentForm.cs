/*
 * Implements a modal dialog that sets up an engine-versus-engine tournament, in either round robin
 * or gauntlet form, and returns the chosen settings to its caller. Engines are split between an
 * available list and an ordered participant list, using the arrow buttons or drag and drop. Each
 * change to the participants or the mode calls SetupTournament, which rebuilds the pairing
 * schedule shown on the second tab. On OK, IsValid checks the choices, and Adopt writes them back
 * into the preference objects and the public matchInfo. Either configure button launches an engine
 * process and sends it "usi". Its replies are collected on the UI thread until "usiok" opens the
 * option dialog.
 */
using Shogidokoro.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Shogidokoro
{
    public class TournamentForm : Form
    {
        /// <summary>
        /// Kept parallel to the items of availableEngineListBox, so a list-box index is also an
        /// index into this list.
        /// </summary>
        private List<Engine> availableEngineList = new List<Engine>();

        /// <summary>
        /// Filled by Adopt when OK succeeds; the caller reads it after the dialog closes.
        /// </summary>
        public MatchInfo matchInfo;

        private TournamentPref tournamentPref;

        private TimePref timePref;

        private MatchOptionPref matchOptionPref;

        private AutoSavePref autoSavePref;

        private TimeControl timeControl;

        private MatchOptionControl matchOptionControl;

        private AutoSaveControl autoSaveControl;

        /// <summary>
        /// All known engines, owned by the caller. Its order matches engineComboBox items, which
        /// DeleteEngine relies on when it removes by index.
        /// </summary>
        private List<Engine> engineList;
        
        /// <summary>
        /// Caller's list, filled in place and kept parallel to participantEngineListBox items.
        /// </summary>
        private List<Engine> participantEngineList;

        /// <summary>
        /// Caller's list, rebuilt in place by SetupTournament; entry i holds the pairs of the round
        /// shown at roundListBox index i.
        /// </summary>
        private List<List<TournamentPair>> roundList;
        
        /// <summary>
        /// Null in round robin mode. In gauntlet mode it holds the engine that plays every round,
        /// and it is kept out of both engine lists.
        /// </summary>
        private Engine gauntletEngine = null;

        /// <summary>
        /// Engine process started by a configure button to read its USI options; killed when the
        /// form closes if it is still running.
        /// </summary>
        private Process process;

        /// <summary>
        /// Reply lines beginning with "option " received from the engine since the last configure
        /// click.
        /// </summary>
        private List<string> optionStrList = new List<string>();

        private string usiEngineName = "";

        private string usiAuthor = "";

        /// <summary>
        /// True when the running configuration targets the combo-box engine, false when it targets
        /// the selected participant; ReceiveFromProcess uses it to pick the engine on "usiok".
        /// </summary>
        private bool configureGauntlet = false;

        /// <summary>
        /// Press location that may start a drag; Point.Empty means no drag is pending, so a press
        /// at exactly (0,0) can never start one.
        /// </summary>
        private Point mouseDownPt = default;

        /// <summary>
        /// Insertion gap under the drop line in participantEngineListBox (0 is above the first
        /// item, Items.Count is after the last); -1 when no line is drawn.
        /// </summary>
        private int dropIndex = 0;

        private IContainer components = null;

        private Button okButton;

        private Button cancelButton;

        private TabControl tabControl;

        private TabPage tabPage1;

        private TabPage tabPage2;

        private GroupBox groupBox1;

        private RadioButton gauntletRadioButton;

        private RadioButton roundRobinRadioButton;

        private Panel autoSavePanel;

        private Label label1;

        private ComboBox engineComboBox;

        private Button removeEngineButton;

        private Button addEngineButton;

        private ListBox participantEngineListBox;

        private ListBox availableEngineListBox;

        private Label label2;

        private ListBox roundListBox;

        private ListView pairListView;

        private ColumnHeader engine1Header;

        private ColumnHeader engine2Header;

        private NumericUpDown seriesUpDown;

        private Label label3;

        private Button configureButton;

        private Button configureButton2;

        private Button upButton;

        private Button downButton;

        private Panel timePanel;

        private Panel matchOptionPanel;

        /// <summary>
        /// The list arguments are used by reference, so the participant and round lists the dialog
        /// builds are visible to the caller.
        /// </summary>
        public TournamentForm(TournamentPref pref, TimePref tPref,
            MatchOptionPref oPref, AutoSavePref savePref,
            List<Engine> eList, List<Engine> pList,
            List<List<TournamentPair>> rList)
        {
            // Must run before SetupForm, which reads and fills the controls it creates.
            InitializeComponent();
            matchInfo = new MatchInfo();
            tournamentPref = pref;
            timePref = tPref;
            matchOptionPref = oPref;
            autoSavePref = savePref;
            engineList = eList;
            participantEngineList = pList;
            roundList = rList;
            SetupForm();
        }

        /// <summary>
        /// Loads the saved tournament preferences into the controls, fills both engine lists and
        /// the schedule, and embeds the time, match option and auto-save sub-controls in their
        /// panels.
        /// </summary>
        private void SetupForm()
        {
            // Setting this true raises its CheckedChanged before the combo box has items, so that
            // handler's Items.Count guard skips it; gauntletEngine is instead set just below from
            // the combo index.
            gauntletRadioButton.Checked = !tournamentPref.IsRoundRobin;

            // With no engines the mode radio buttons and gauntlet controls are all disabled, since
            // there is nothing to choose.
            if (engineList.Count > 0)
            {
                int gauntletIndex = ComboBoxUtil.
                    SetupEngineComboBox(engineComboBox, engineList,
                    tournamentPref.GauntletEngine.Path);
                if (gauntletRadioButton.Checked)
                {
                    gauntletEngine = engineList[gauntletIndex];
                    engineComboBox.Enabled = true;
                    configureButton.Enabled = true;
                }
            }
            else
            {
                roundRobinRadioButton.Enabled = false;
                gauntletRadioButton.Enabled = false;
                engineComboBox.Enabled = false;
                configureButton.Enabled = false;
            }

            // Must follow the gauntlet assignment above so the gauntlet engine is left out of both
            // lists.
            SetupBothListBox();

            seriesUpDown.Value = tournamentPref.SeriesGames;

            timeControl = new TimeControl(timePref);
            timePanel.Controls.Add(timeControl);
            matchOptionControl = new MatchOptionControl(matchOptionPref);
            matchOptionPanel.Controls.Add(matchOptionControl);
            autoSaveControl = new AutoSaveControl(autoSavePref);
            autoSavePanel.Controls.Add(autoSaveControl);

            // Off Windows, drag and drop is turned off; MouseMoving also returns early there, so
            // only the buttons move engines.
            if (!OSUtil.IsWindows())
            {
                availableEngineListBox.AllowDrop = false;
                participantEngineListBox.AllowDrop = false;
            }
        }

        /// <summary>
        /// Splits engineList into available and participant engines from the saved
        /// ParticipantPathList, skipping the gauntlet engine, then builds the schedule.
        /// </summary>
        private void SetupBothListBox()
        {
            List<Engine> participantList = new List<Engine>();
            foreach (Engine engine in engineList)
            {
                // Engines are told apart by Path plus Suffix; the gauntlet engine matches on both
                // and is placed in neither list.
                if (gauntletEngine == null ||
                    !gauntletEngine.Path.Equals(engine.Path) || !gauntletEngine.Suffix.Equals(engine.Suffix))
                {
                    bool isParticipant = false;
                    foreach (string path in tournamentPref.ParticipantPathList)
                    {
                        // The saved list stores only paths, so engines sharing a path are counted:
                        // an engine joins while fewer with that path have been taken than the path
                        // appears in the saved list. For example, a path listed twice admits two
                        // engines with that path and sends a third to the available list.
                        if (path.Equals(engine.Path) && participantList.FindAll(p => p.Path.Equals(path)).Count < tournamentPref.ParticipantPathList.FindAll(p => p.Equals(path)).Count)
                        {
                            isParticipant = true;
                            break;
                        }
                    }
                    if (isParticipant)
                    {
                        participantList.Add(engine);
                    }
                    else
                    {
                        availableEngineListBox.Items.Add(engine.NameWithSuffix);
                        availableEngineList.Add(engine);
                    }
                }
            }
            // Adds participants in saved-list order rather than engineList order. The reference
            // Contains check and the break let each saved entry claim one engine not yet placed.
            foreach (string path in tournamentPref.ParticipantPathList)
            {
                foreach (Engine engine in participantList)
                {
                    if (engine.Path.Equals(path) && !participantEngineList.Contains(engine))
                    {
                        participantEngineListBox.Items.Add(engine.NameWithSuffix);
                        participantEngineList.Add(engine);
                        break;
                    }
                }
            }
            SetupTournament();
        }

        /// <summary>
        /// Rebuilds one list box from its backing list; the available list is sorted first so it
        /// stays in Engine's default order.
        /// </summary>
        private void SetupListBox(List<Engine> list, bool isAvailable)
        {
            ListBox listBox = isAvailable ?
                availableEngineListBox : participantEngineListBox;
            // Saved before Items.Clear resets scrolling, so the available list can be put back at
            // the same scroll position.
            int topIndex = listBox.TopIndex;

            if (isAvailable)
            {
                list.Sort();
            }
            // Clearing the selection raises SelectedIndexChanged, which disables the buttons that
            // need a selection before the items are replaced.
            if (listBox.SelectedIndex != -1)
            {
                listBox.SelectedIndex = -1;
            }
            listBox.Items.Clear();
            foreach (Engine engine in list)
            {
                listBox.Items.Add(engine.NameWithSuffix);
            }
            if (isAvailable && topIndex >= 0 && topIndex < listBox.Items.Count)
            {
                listBox.TopIndex = topIndex;
            }
        }

        /// <summary>
        /// Appends the selected available engine to the end of the participants. The button is
        /// enabled only while an item is selected, so selectedIndex is not -1 here.
        /// </summary>
        private void addEngineButton_Click(object sender, EventArgs e)
        {
            int selectedIndex = availableEngineListBox.SelectedIndex;

            participantEngineList.Add(availableEngineList[selectedIndex]);
            // The participant box is rebuilt before the available item is removed, so both lists
            // are consistent again when SetupTournament runs.
            SetupListBox(participantEngineList, false);

            availableEngineList.RemoveAt(selectedIndex);
            // The available item is removed directly instead of rebuilding the box, which keeps
            // its scroll position.
            availableEngineListBox.Items.RemoveAt(selectedIndex);
            CheckListBoxTopIndex(availableEngineListBox);

            SetupTournament();
        }

        private void removeEngineButton_Click(object sender, EventArgs e)
        {
            int selectedIndex = participantEngineListBox.SelectedIndex;

            availableEngineList.Add(participantEngineList[selectedIndex]);
            SetupListBox(availableEngineList, true);

            participantEngineList.RemoveAt(selectedIndex);
            participantEngineListBox.Items.RemoveAt(selectedIndex);
            CheckListBoxTopIndex(participantEngineListBox);

            SetupTournament();
        }

        /// <summary>
        /// Scrolls back to the top once every item fits. For example, with a height of 120 and an
        /// item height of 15, eight rows show, so a box of eight or fewer items with TopIndex 1 is
        /// reset to 0.
        /// </summary>
        private void CheckListBoxTopIndex(ListBox listBox)
        {
            int visibleItemCount = listBox.Height / listBox.ItemHeight;
            if (listBox.TopIndex > 0 && listBox.Items.Count <= visibleItemCount)
            {
                listBox.TopIndex = 0;
            }
        }

        /// <summary>
        /// Swaps the selected participant with the one above it; upButton is enabled only when the
        /// selection is above 0, so index - 1 is at least 0.
        /// </summary>
        private void upButton_Click(object sender, EventArgs e)
        {
            int index = participantEngineListBox.SelectedIndex;
            Engine engine = participantEngineList[index];

            participantEngineList.RemoveAt(index);
            // Order matters for the schedule, because MakeRoundRobinPair and MakeGauntletPair
            // assign sides and round numbers by list position.
            participantEngineList.Insert(index - 1, engine);
            participantEngineListBox.Items.RemoveAt(index);
            participantEngineListBox.Items.Insert(index - 1, engine.NameWithSuffix);
            participantEngineListBox.SelectedIndex = index - 1;

            SetupTournament();
        }

        /// <summary>
        /// Moves the selected participant one place down while keeping the view steady. downButton
        /// is enabled only when the selection is not the last item.
        /// </summary>
        private void downButton_Click(object sender, EventArgs e)
        {
            int topIndex = participantEngineListBox.TopIndex;
            int index = participantEngineListBox.SelectedIndex;
            Engine engine = participantEngineList[index];

            participantEngineList.RemoveAt(index);
            participantEngineList.Insert(index + 1, engine);
            participantEngineListBox.Items.RemoveAt(index);
            participantEngineListBox.Items.Insert(index + 1, engine.NameWithSuffix);
            participantEngineListBox.SelectedIndex = index + 1;
            // If the reinsertion scrolled the box above its old top while the new selection is
            // still at or below that top, the old top is restored. If the moved item was above the
            // old top and thus hidden, the view is scrolled to show it at the top.
            if (topIndex > 0 && participantEngineListBox.TopIndex < topIndex &&
                topIndex <= participantEngineListBox.SelectedIndex)
            {
                participantEngineListBox.TopIndex = topIndex;
            }
            else if (index < topIndex)
            {
                participantEngineListBox.TopIndex = participantEngineListBox.SelectedIndex;
            }

            SetupTournament();
        }

        private void availableEngineListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            addEngineButton.Enabled = availableEngineListBox.SelectedIndex != -1;
        }

        /// <summary>
        /// Keeps the button states in step with the selection: up needs an item above it, and down
        /// needs an item below it.
        /// </summary>
        private void participantEngineListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            removeEngineButton.Enabled = participantEngineListBox.SelectedIndex != -1;
            configureButton2.Enabled = participantEngineListBox.SelectedIndex != -1;
            upButton.Enabled = participantEngineListBox.SelectedIndex > 0;
            downButton.Enabled = participantEngineListBox.SelectedIndex != -1 &&
                participantEngineListBox.SelectedIndex < participantEngineListBox.Items.Count - 1;
        }

        /// <summary>
        /// Shows the pairs of the chosen round as rows of first and second engine.
        /// </summary>
        private void roundListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            pairListView.Items.Clear();
            if (roundListBox.SelectedIndex == -1)
            {
                return;
            }
            foreach (TournamentPair pair in roundList[roundListBox.SelectedIndex])
            {
                pairListView.Items.Add(pair.Engine1.NameWithSuffix).
                    SubItems.Add(pair.Engine2.NameWithSuffix);
            }
        }

        /// <summary>
        /// Returns the gauntlet engine to the available list and rebuilds the schedule as a round
        /// robin. Only the newly checked button acts, because the other button's CheckedChanged
        /// also fires.
        /// </summary>
        private void roundRobinRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (roundRobinRadioButton.Checked)
            {
                availableEngineList.Add(gauntletEngine);
                gauntletEngine = null;
                SetupListBox(availableEngineList, true);
                SetupTournament();
                engineComboBox.Enabled = false;
                configureButton.Enabled = false;
            }
        }

        private void gauntletRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Takes the combo-box engine as the gauntlet engine and removes it from both lists by
            // Path and Suffix, so it cannot also be a participant.
            if (gauntletRadioButton.Checked && engineComboBox.Items.Count > 0)
            {
                gauntletEngine = engineList[engineComboBox.SelectedIndex];
                DeleteEngineFromList(availableEngineList, gauntletEngine);
                DeleteEngineFromList(participantEngineList, gauntletEngine);
                SetupListBox(availableEngineList, true);
                SetupListBox(participantEngineList, false);
                SetupTournament();
                engineComboBox.Enabled = engineComboBox.Items.Count > 0;
                configureButton.Enabled = engineComboBox.Items.Count > 0;
            }
        }

        /// <summary>
        /// Replaces the gauntlet engine with the newly chosen one. It is ignored while the combo
        /// box is disabled, as in round robin mode.
        /// </summary>
        private void engineComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!engineComboBox.Enabled)
            {
                return;
            }

            Engine oldEngine = gauntletEngine;
            gauntletEngine = engineList[engineComboBox.SelectedIndex];
            DeleteEngineFromList(availableEngineList, gauntletEngine);
            DeleteEngineFromList(participantEngineList, gauntletEngine);
            // The previous gauntlet engine goes back to the available list only if its file still
            // exists and it is a different engine, judged by Path or Suffix.
            if (File.Exists(oldEngine.Path) && (!gauntletEngine.Path.Equals(oldEngine.Path) || !gauntletEngine.Suffix.Equals(oldEngine.Suffix)))
            {
                availableEngineList.Add(oldEngine);
            }
            SetupListBox(availableEngineList, true);
            SetupListBox(participantEngineList, false);
            SetupTournament();
        }

        /// <summary>
        /// Removes the first entry matching on both Path and Suffix, and returns its former index,
        /// or -1 when none matches.
        /// </summary>
        private int DeleteEngineFromList(List<Engine> list, Engine deleteEngine)
        {
            int deleteIndex = -1;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Path.Equals(deleteEngine.Path) && list[i].Suffix.Equals(deleteEngine.Suffix))
                {
                    list.RemoveAt(i);
                    deleteIndex = i;
                    break;
                }
            }
            return deleteIndex;
        }

        /// <summary>
        /// Drops an engine whose file is missing from the participants, from the caller's
        /// engineList and from the combo box, then rebuilds the schedule.
        /// </summary>
        private void DeleteEngine(Engine engine)
        {
            DeleteEngineFromList(participantEngineList, engine);
            SetupListBox(participantEngineList, false);
            int index = DeleteEngineFromList(engineList, engine);

            // Uses the engineList index, which relies on the combo items being in the same order
            // as engineList.
            engineComboBox.Items.RemoveAt(index);
            if (engineComboBox.Items.Count > 0)
            {
                // If the removed item was the selected one, the first remaining engine is
                // selected; in gauntlet mode it also becomes the gauntlet engine.
                if (engineComboBox.SelectedIndex == -1)
                {
                    engineComboBox.SelectedIndex = 0;
                }
                if (gauntletRadioButton.Checked)
                {
                    gauntletEngine = engineList[engineComboBox.SelectedIndex];
                }
            }
            else
            {
                roundRobinRadioButton.Enabled = false;
                gauntletRadioButton.Enabled = false;
                engineComboBox.Enabled = false;
                configureButton.Enabled = false;
            }

            SetupTournament();
        }

        private void availableEngineListBox_MouseDown(object sender, MouseEventArgs e)
        {
            SetMouseDownPt(sender, e);
        }

        private void participantEngineListBox_MouseDown(object sender, MouseEventArgs e)
        {
            SetMouseDownPt(sender, e);
        }

        /// <summary>
        /// Records the press point only for a left press on an item, so a press on empty space
        /// below the items never starts a drag.
        /// </summary>
        private void SetMouseDownPt(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                int index = ((ListBox)sender).IndexFromPoint(e.Location);
                if (index >= 0)
                {
                    mouseDownPt = e.Location;
                }
            }
        }

        private void availableEngineListBox_MouseMove(object sender, MouseEventArgs e)
        {
            MouseMoving(sender, e);
        }

        private void participantEngineListBox_MouseMove(object sender, MouseEventArgs e)
        {
            MouseMoving(sender, e);
        }

        /// <summary>
        /// Starts a drag once the pointer leaves the system drag rectangle centred on the press
        /// point. A move inside that rectangle is treated as part of a click.
        /// </summary>
        private void MouseMoving(object sender, MouseEventArgs e)
        {
            if (!OSUtil.IsWindows())
            {
                return;
            }

            if (mouseDownPt != Point.Empty)
            {
                // For example, with a DragSize of 4 by 4 and a press at (10, 20), the rectangle
                // spans x 8 to 11 and y 18 to 21.
                Rectangle dragRect = new Rectangle(
                    mouseDownPt.X - SystemInformation.DragSize.Width / 2,
                    mouseDownPt.Y - SystemInformation.DragSize.Height / 2,
                    SystemInformation.DragSize.Width,
                    SystemInformation.DragSize.Height);
                if (!dragRect.Contains(e.Location))
                {
                    ListBox listBox = (ListBox)sender;
                    int index = listBox.IndexFromPoint(mouseDownPt);
                    // Only a drag of the selected item is started, so item.Index can be used as
                    // the source index when the drop arrives.
                    if (index == listBox.SelectedIndex)
                    {
                        ListBoxItem item = new ListBoxItem(listBox, index);
                        // DoDragDrop blocks until the drop finishes; after that the button states
                        // are recomputed for whatever selection remains.
                        listBox.DoDragDrop(item, DragDropEffects.Move);
                        if (listBox == availableEngineListBox &&
                            availableEngineListBox.SelectedIndex != -1)
                        {
                            availableEngineListBox_SelectedIndexChanged(null, null);
                        }
                        else if (listBox == participantEngineListBox)
                        {
                            if (participantEngineListBox.SelectedIndex != -1)
                            {
                                participantEngineListBox_SelectedIndexChanged(null, null);
                            }
                            Refresh();
                        }
                    }
                    // Cleared whether or not a drag started, so a further move needs a fresh
                    // press.
                    mouseDownPt = Point.Empty;
                }
            }
        }

        private void availableEngineListBox_MouseUp(object sender, MouseEventArgs e)
        {
            mouseDownPt = Point.Empty;
        }

        private void participantEngineListBox_MouseUp(object sender, MouseEventArgs e)
        {
            mouseDownPt = Point.Empty;
        }

        /// <summary>
        /// Accepts only ListBoxItem data from these list boxes; any other drag is refused.
        /// </summary>
        private void availableEngineListBox_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ListBoxItem)))
            {
                e.Effect = DragDropEffects.Move;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// No drop line is drawn yet when a drag enters the participant box.
        /// </summary>
        private void participantEngineListBox_DragEnter(object sender, DragEventArgs e)
        {
            dropIndex = -1;
        }

        /// <summary>
        /// Tracks the insertion gap under the pointer and draws a line there, and refuses the drop
        /// over the scroll bar or outside the box.
        /// </summary>
        private void participantEngineListBox_DragOver(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(ListBoxItem)))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            // Shifting the pointer down by half a row turns a hit on an item into the nearest gap.
            // For example, with a row height of 16, a pointer 10 pixels into row 0 tests at 18,
            // gives index 1, and places the line between rows 0 and 1.
            int offset = participantEngineListBox.ItemHeight / 2;
            Point point = participantEngineListBox.PointToClient(new Point(e.X, e.Y + offset));
            // The horizontal range that counts as a drop area: the box width minus the scroll bar
            // width and a 4-pixel margin.
            int scrollBarWidth = participantEngineListBox.Width - (SystemInformation.VerticalScrollBarWidth + 4);
            if (point.X < 0 || point.X >= scrollBarWidth)
            {
                if (dropIndex != -1)
                {
                    DrawDropLine(dropIndex, -1);
                    dropIndex = -1;
                }
                e.Effect = DragDropEffects.None;
                return;
            }

            e.Effect = DragDropEffects.Move;

            int index = participantEngineListBox.IndexFromPoint(point);
            // Below the last item, or past the visible rows, IndexFromPoint gives -1. The gap
            // becomes Items.Count if the remaining items all fit in view, otherwise the gap just
            // past the last visible row.
            if (index == -1)
            {
                int visibleItemCount = participantEngineListBox.Height / participantEngineListBox.ItemHeight;
                if (participantEngineListBox.Items.Count - participantEngineListBox.TopIndex <= visibleItemCount)
                {
                    index = participantEngineListBox.Items.Count;
                }
                else
                {
                    index = participantEngineListBox.TopIndex + visibleItemCount;
                }
            }
            // Redraws only when the gap changes, because the line is drawn reversibly and a second
            // draw at the same place would erase it.
            if (index != dropIndex)
            {
                DrawDropLine(dropIndex, index);
                dropIndex = index;
            }
        }

        /// <summary>
        /// Only a drag from the participant box is accepted. The drop position is ignored because
        /// the available list is always re-sorted.
        /// </summary>
        private void availableEngineListBox_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ListBoxItem)))
            {
                ListBoxItem item = (ListBoxItem)e.Data.GetData(typeof(ListBoxItem));
                if (item.SrcListBox == participantEngineListBox)
                {
                    availableEngineList.Add(participantEngineList[item.Index]);
                    SetupListBox(availableEngineList, true);

                    participantEngineList.RemoveAt(item.Index);
                    participantEngineListBox.Items.RemoveAt(item.Index);
                    CheckListBoxTopIndex(participantEngineListBox);
                    SetupTournament();
                }
            }
        }

        /// <summary>
        /// Handles two cases: inserting an available engine at the drop gap, or moving a
        /// participant to a new gap.
        /// </summary>
        private void participantEngineListBox_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ListBoxItem)))
            {
                // The line is erased first, while dropIndex still names the gap where it was
                // drawn.
                DrawDropLine(dropIndex, -1);
                ListBoxItem item = (ListBoxItem)e.Data.GetData(typeof(ListBoxItem));
                if (item.SrcListBox == availableEngineListBox)
                {
                    participantEngineList.Insert(dropIndex, availableEngineList[item.Index]);
                    int topIndex = participantEngineListBox.TopIndex;
                    SetupListBox(participantEngineList, false);
                    // Rebuilding the box resets its scroll position, so the earlier TopIndex is
                    // put back.
                    participantEngineListBox.TopIndex = topIndex;

                    availableEngineList.RemoveAt(item.Index);
                    availableEngineListBox.Items.RemoveAt(item.Index);
                    CheckListBoxTopIndex(availableEngineListBox);
                    SetupTournament();
                }
                else if (item.SrcListBox == participantEngineListBox && 
                    dropIndex != item.Index && dropIndex - 1 != item.Index)
                {
                    // Removing the item first shifts later positions up by one. For example,
                    // moving item 1 to gap 4 (above item 4) reinserts it at index 3.
                    if (dropIndex > item.Index)
                    {
                        dropIndex--;
                    }

                    Engine engine = participantEngineList[item.Index];
                    participantEngineList.RemoveAt(item.Index);
                    participantEngineList.Insert(dropIndex, engine);
                    int topIndex = participantEngineListBox.TopIndex;
                    SetupListBox(participantEngineList, false);
                    participantEngineListBox.TopIndex = topIndex;
                    SetupTournament();
                }
            }
        }

        /// <summary>
        /// Erases the drop line when the drag leaves; DragEnter resets dropIndex on the next entry.
        /// </summary>
        private void participantEngineListBox_DragLeave(object sender, EventArgs e)
        {
            DrawDropLine(dropIndex, -1);
        }

        /// <summary>
        /// Draws or erases a one-pixel horizontal line at a gap as a reversible (XOR) frame in
        /// screen coordinates, so drawing the same spot twice removes it. An index of -1 skips that
        /// part.
        /// </summary>
        private void DrawDropLine(int eraseIndex, int drawIndex)
        {
            int scrollBarWidth = participantEngineListBox.Width - (SystemInformation.VerticalScrollBarWidth + 4);
            if (eraseIndex != -1)
            {
                // Row position relative to the top visible item; for example, gap 5 with TopIndex
                // 2 and a row height of 16 gives y = 48. The erase lands in the right place only
                // if TopIndex has not changed since the draw.
                int y = participantEngineListBox.ItemHeight * (eraseIndex - participantEngineListBox.TopIndex);
                ControlPaint.DrawReversibleFrame(
                    new Rectangle(participantEngineListBox.PointToScreen(new Point(0, y)),
                        new Size(scrollBarWidth, 1)),
                    Color.White, FrameStyle.Thick);
            }
            if (drawIndex != -1)
            {
                int y = participantEngineListBox.ItemHeight * (drawIndex - participantEngineListBox.TopIndex);
                ControlPaint.DrawReversibleFrame(
                    new Rectangle(participantEngineListBox.PointToScreen(new Point(0, y)),
                        new Size(scrollBarWidth, 1)),
                    Color.White, FrameStyle.Thick);
            }
        }

        /// <summary>
        /// Rebuilds the whole schedule and its views from the current participants and mode. Every
        /// change to the participants or the mode calls it, which keeps roundList in step with the
        /// lists.
        /// </summary>
        private void SetupTournament()
        {
            roundList.Clear();
            roundListBox.Items.Clear();
            pairListView.Items.Clear();
            if (roundRobinRadioButton.Checked)
            {
                MakeRoundRobinPair();
            }
            else
            {
                MakeGauntletPair();
            }
        }

        /// <summary>
        /// Builds a round robin schedule by the circle method: index 0 stays fixed and the others
        /// rotate each round, so every pair meets once over tmpList.Count - 1 rounds.
        /// </summary>
        private void MakeRoundRobinPair()
        {
            if (participantEngineList.Count < 2)
            {
                return;
            }
            List<Engine> tmpList = new List<Engine>();
            // With an odd number of participants, a blank Engine is put at index 0. Whoever it is
            // paired with sits out that round, so 3 engines give 3 rounds of one game each.
            if (participantEngineList.Count % 2 == 1)
            {
                Engine engine = new Engine();
                tmpList.Add(engine);
            }
            foreach (Engine engine in participantEngineList)
            {
                tmpList.Add(engine);
            }
            // Rotation step per round. For example, with 4 entries allDiff is 1 and the rounds are
            // [0,1,2,3], [0,3,1,2] and [0,2,3,1], giving the pairs 0-3 and 1-2, then 2-0 and 3-1,
            // then 0-1 and 2-3. Those are all six pairs.
            int allDiff = (tmpList.Count - 2) / 2;
            for (int i = 0; i < tmpList.Count - 1; i++)
            {
                string round = string.Format(Properties.Resources.Round, i + 1);
                roundListBox.Items.Add(round);
                List<TournamentPair> pairList = new List<TournamentPair>();
                List<int> indexList = new List<int>();
                for (int roundIndex = 0; roundIndex < tmpList.Count; roundIndex++)
                {
                    int index = roundIndex;
                    if (index > 0)
                    {
                        // Shifts positions 1..n-1 back by the rotation and wraps them into that
                        // same range, leaving position 0 fixed.
                        index -= (allDiff * i) % (tmpList.Count - 1);
                        if (index <= 0)
                        {
                            index += tmpList.Count - 1;
                        }
                    }
                    indexList.Add(index);
                }
                int pairIndex = 0;
                // Position k faces position n-1-k, giving n/2 pairs per round.
                for (int k = 0; k < tmpList.Count / 2; k++)
                {
                    // With an odd count this first pair holds the blank engine, so it is skipped.
                    // pairIndex counts only the pairs that are kept.
                    if (k == 0 && participantEngineList.Count % 2 == 1)
                    {
                        continue;
                    }
                    int index1, index2;
                    if (k == 0)
                    {
                        // The fixed entry swaps sides on odd-numbered rounds (i odd), so it does
                        // not always play first.
                        index1 = i % 2 == 0 ? indexList[k] : indexList[tmpList.Count - 1 - k];
                        index2 = i % 2 == 0 ? indexList[tmpList.Count - 1 - k] : indexList[k];
                    }
                    else
                    {
                        index1 = indexList[k];
                        index2 = indexList[tmpList.Count - 1 - k];
                    }
                    Engine engine1 = tmpList[index1];
                    Engine engine2 = tmpList[index2];
                    TournamentPair pair = new TournamentPair(engine1, engine2, i, pairIndex);
                    pairList.Add(pair);
                    pairIndex++;
                }
                roundList.Add(pairList);
            }
        }

        /// <summary>
        /// Builds one round per participant, each a single game against the gauntlet engine. The
        /// gauntlet engine plays first in rounds 1, 3, 5 and so on, and second in the others.
        /// </summary>
        private void MakeGauntletPair()
        {
            if (participantEngineList.Count < 1)
            {
                return;
            }
            List<Engine> tmpList = new List<Engine>();
            foreach (Engine engine in participantEngineList)
            {
                tmpList.Add(engine);
            }
            for (int i = 0; i < tmpList.Count; i++)
            {
                string name = string.Format(Properties.Resources.Round, i + 1);
                roundListBox.Items.Add(name);
                List<TournamentPair> pairList = new List<TournamentPair>();
                Engine engine1 = i % 2 == 0 ? gauntletEngine : tmpList[i];
                Engine engine2 = i % 2 == 0 ? tmpList[i] : gauntletEngine;
                TournamentPair pair = new TournamentPair(engine1, engine2, i, 0);
                pairList.Add(pair);
                roundList.Add(pairList);
            }
        }

        public Engine GetGauntletEngine()
        {
            return gauntletEngine;
        }

        /// <summary>
        /// The dialog stays open when validation fails, so the user can correct the choices and
        /// press OK again.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            if (!IsValid())
            {
                return;
            }

            Adopt();
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Checks the choices in order and stops at the first problem.
        /// </summary>
        private bool IsValid()
        {
            if (participantEngineListBox.Items.Count == 0)
            {
                MessageBox.Show(Resources.NoParticipant,
                    Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            if (roundRobinRadioButton.Checked && participantEngineListBox.Items.Count == 1)
            {
                MessageBox.Show(Resources.OneParticipant,
                    Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // A missing engine file is reported and the engine is removed through DeleteEngine.
            // The method then returns at once, which also avoids changing participantEngineList
            // while it is being enumerated below.
            if (gauntletRadioButton.Checked && !File.Exists(gauntletEngine.Path))
            {
                string str = String.Format(Resources.EngineNotExist,
                    gauntletEngine.NameWithSuffix);
                MessageBox.Show(str, Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                DeleteEngine(gauntletEngine);
                return false;
            }
            foreach (Engine engine in participantEngineList)
            {
                if (!File.Exists(engine.Path))
                {
                    string str = String.Format(Resources.EngineNotExist,
                        engine.NameWithSuffix);
                    MessageBox.Show(str, Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    DeleteEngine(engine);
                    return false;
                }
            }
            if (!timeControl.IsValid())
            {
                return false;
            }
            if (!autoSaveControl.IsValid())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the dialog's choices into the preference objects and then fills matchInfo for an
        /// all-engine tournament.
        /// </summary>
        private void Adopt()
        {
            tournamentPref.IsRoundRobin = roundRobinRadioButton.Checked;
            // The saved gauntlet engine is replaced only in gauntlet mode, so a round robin keeps
            // the earlier choice.
            if (gauntletRadioButton.Checked)
            {
                tournamentPref.GauntletEngine = gauntletEngine;
            }
            // Only paths are stored, which is why SetupBothListBox matches participants by
            // counting paths.
            tournamentPref.ParticipantPathList.Clear();
            foreach (Engine engine in participantEngineList)
            {
                tournamentPref.ParticipantPathList.Add(engine.Path);
            }
            tournamentPref.SeriesGames = (int)seriesUpDown.Value;
            // Each sub-control's Adopt is called before its preference object is copied into
            // matchInfo.
            timeControl.Adopt();
            timePref.SetToMatchInfo(matchInfo);
            matchOptionControl.Adopt();
            autoSaveControl.Adopt();
            tournamentPref.SetToMatchInfo(matchInfo);

            matchInfo.MatchType = MatchType.EngineToEngine;
            matchInfo.SentePlayerType = PlayerType.Engine;
            matchInfo.GotePlayerType = PlayerType.Engine;
            matchInfo.IsTournament = true;
            matchInfo.LeastTimePerMove = 1;
            matchInfo.StartTime = DateTime.Now;
        }

        /// <summary>
        /// Starts the combo-box engine and sends "usi" so its options can be edited once it answers
        /// "usiok" in ReceiveFromProcess.
        /// </summary>
        private void configureButton_Click(object sender, EventArgs e)
        {
            int selectedIndex = engineComboBox.SelectedIndex;
            Engine engine = engineList[selectedIndex];
            if (!File.Exists(engine.Path))
            {
                string str = String.Format(Resources.EngineNotExist,
                    engine.NameWithSuffix);
                MessageBox.Show(str, Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                DeleteEngine(engine);
                return;
            }

            // Clears the replies from any earlier configuration, because ReceiveFromProcess
            // appends to these fields.
            usiEngineName = "";
            usiAuthor = "";
            optionStrList.Clear();
            // Both configure buttons stay disabled until "usiok" is handled, so only one engine is
            // queried at a time. They are re-enabled at once if the process fails to start.
            configureButton.Enabled = false;
            configureButton2.Enabled = false;
            configureGauntlet = true;
            bool isStarted = ProcessUtil.StartProcess(ref process, engine.Path,
                new DataReceivedEventHandler(DataReceivedHandler));
            if (isStarted)
            {
                ProcessUtil.SendToEngine(process, "usi");
            }
            else
            {
                configureButton.Enabled = 
                    gauntletRadioButton.Checked && engineComboBox.Items.Count > 0;
                configureButton2.Enabled =
                    participantEngineListBox.SelectedIndex != -1;
            }
        }

        /// <summary>
        /// Same as configureButton_Click but for the selected participant; configureGauntlet false
        /// makes ReceiveFromProcess target the participant list.
        /// </summary>
        private void configureButton2_Click(object sender, EventArgs e)
        {
            int selectedIndex = participantEngineListBox.SelectedIndex;
            Engine engine = participantEngineList[selectedIndex];
            if (!File.Exists(engine.Path))
            {
                string str = String.Format(Resources.EngineNotExist,
                    engine.NameWithSuffix);
                MessageBox.Show(str, Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                DeleteEngine(engine);
                return;
            }

            usiEngineName = "";
            usiAuthor = "";
            optionStrList.Clear();
            configureButton.Enabled = false;
            configureButton2.Enabled = false;
            configureGauntlet = false;
            bool isStarted = ProcessUtil.StartProcess(ref process, engine.Path,
                new DataReceivedEventHandler(DataReceivedHandler));
            if (isStarted)
            {
                ProcessUtil.SendToEngine(process, "usi");
            }
            else
            {
                configureButton.Enabled =
                    gauntletRadioButton.Checked && engineComboBox.Items.Count > 0;
                configureButton2.Enabled =
                    participantEngineListBox.SelectedIndex != -1;
            }
        }

        /// <summary>
        /// Process output events arrive on a worker thread, so each non-empty line is passed to the
        /// UI thread with Invoke, which waits until it is handled.
        /// </summary>
        private void DataReceivedHandler(Object sender, DataReceivedEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Data))
            {
                this.Invoke(new ReceiveFromProcessDelegate(ReceiveFromProcess), e.Data);
            }
        }

        private delegate void ReceiveFromProcessDelegate(string line);

        /// <summary>
        /// Collects the engine's USI identification and option lines. On "usiok" it shows the
        /// option dialog, updates the engine's name and author, and tells the engine to quit.
        /// </summary>
        private void ReceiveFromProcess(string line)
        {
            DebugFormUtil.AppendLogText("<C:" + line);

            if (line.StartsWith("id name "))
            {
                usiEngineName = line.Substring("id name ".Length);
            }
            else if (line.StartsWith("id author "))
            {
                usiAuthor = line.Substring("id author ".Length);
            }
            else if (line.StartsWith("option "))
            {
                optionStrList.Add(line);
            }
            else if (line.Equals("usiok"))
            {
                // The target engine is read from the current selection when "usiok" arrives, using
                // configureGauntlet to choose between the combo box and the participant list.
                Engine engine = null;
                if (configureGauntlet)
                {
                    engine = engineList[engineComboBox.SelectedIndex];
                }
                else
                {
                    engine = participantEngineList[participantEngineListBox.SelectedIndex];
                }

                // USI オプションウィンドウを開き、設定を受け取る
                List<USIOption> modOptionStrList = engine.MakeOptionList(optionStrList);
                // Shown modally with the live process, so the engine keeps running until the
                // dialog closes and "quit" is sent below.
                using (USIOptionForm usiOptionForm = new USIOptionForm(modOptionStrList,
                    process, engine))
                {
                    usiOptionForm.ShowDialog();
                }

                // When the engine reports a different name, each displayed copy is renamed,
                // including the combo box entry if its selected engine has the same path.
                if (!usiEngineName.Equals(engine.Name))
                {
                    engine.Name = usiEngineName;
                    if (configureGauntlet)
                    {
                        engineComboBox.Items[engineComboBox.SelectedIndex] =
                            engine.NameWithSuffix;
                    }
                    else
                    {
                        participantEngineListBox.Items[participantEngineListBox.SelectedIndex] =
                            engine.NameWithSuffix;
                        if (engineList[engineComboBox.SelectedIndex].Path.Equals(engine.Path))
                        {
                            engineComboBox.Items[engineComboBox.SelectedIndex] =
                                engine.NameWithSuffix;
                        }
                    }
                }
                if (!usiAuthor.Equals(engine.Author))
                {
                    engine.Author = usiAuthor;
                }
                if (process != null && !process.HasExited)
                {
                    ProcessUtil.SendToEngine(process, "quit");
                }

                configureButton.Enabled = 
                    gauntletRadioButton.Checked && engineComboBox.Items.Count > 0;
                configureButton2.Enabled =
                    participantEngineListBox.SelectedIndex != -1;
            }
        }

        /// <summary>
        /// Kills a configuration process still running when the form closes. Exceptions are
        /// ignored, for example when the process exits between the HasExited check and Kill.
        /// </summary>
        private void TournamentForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                if (process != null && !process.HasExited)
                {
                    process.Kill();
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls and wires their events. Round robin starts checked and
        /// the series count is limited to 1 through 9999.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TournamentForm));
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.tabControl = new TabControl();
            this.tabPage1 = new TabPage();
            this.autoSavePanel = new Panel();
            this.matchOptionPanel = new Panel();
            this.timePanel = new Panel();
            this.downButton = new Button();
            this.upButton = new Button();
            this.configureButton2 = new Button();
            this.seriesUpDown = new NumericUpDown();
            this.label3 = new Label();
            this.removeEngineButton = new Button();
            this.addEngineButton = new Button();
            this.participantEngineListBox = new ListBox();
            this.availableEngineListBox = new ListBox();
            this.label2 = new Label();
            this.label1 = new Label();
            this.groupBox1 = new GroupBox();
            this.configureButton = new Button();
            this.engineComboBox = new ComboBox();
            this.gauntletRadioButton = new RadioButton();
            this.roundRobinRadioButton = new RadioButton();
            this.tabPage2 = new TabPage();
            this.pairListView = new ListView();
            this.engine1Header = new ColumnHeader();
            this.engine2Header = new ColumnHeader();
            this.roundListBox = new ListBox();
            this.tabControl.SuspendLayout();
            this.tabPage1.SuspendLayout();
            ((ISupportInitialize)(this.seriesUpDown)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPage1);
            this.tabControl.Controls.Add(this.tabPage2);
            resources.ApplyResources(this.tabControl, "tabControl");
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = SystemColors.Control;
            this.tabPage1.Controls.Add(this.autoSavePanel);
            this.tabPage1.Controls.Add(this.matchOptionPanel);
            this.tabPage1.Controls.Add(this.timePanel);
            this.tabPage1.Controls.Add(this.downButton);
            this.tabPage1.Controls.Add(this.upButton);
            this.tabPage1.Controls.Add(this.configureButton2);
            this.tabPage1.Controls.Add(this.seriesUpDown);
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Controls.Add(this.removeEngineButton);
            this.tabPage1.Controls.Add(this.addEngineButton);
            this.tabPage1.Controls.Add(this.participantEngineListBox);
            this.tabPage1.Controls.Add(this.availableEngineListBox);
            this.tabPage1.Controls.Add(this.label2);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Controls.Add(this.groupBox1);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            // 
            // autoSavePanel
            // 
            resources.ApplyResources(this.autoSavePanel, "autoSavePanel");
            this.autoSavePanel.Name = "autoSavePanel";
            // 
            // matchOptionPanel
            // 
            resources.ApplyResources(this.matchOptionPanel, "matchOptionPanel");
            this.matchOptionPanel.Name = "matchOptionPanel";
            // 
            // timePanel
            // 
            resources.ApplyResources(this.timePanel, "timePanel");
            this.timePanel.Name = "timePanel";
            // 
            // downButton
            // 
            resources.ApplyResources(this.downButton, "downButton");
            this.downButton.Image = Resources.downArrow;
            this.downButton.Name = "downButton";
            this.downButton.UseVisualStyleBackColor = true;
            this.downButton.Click += new EventHandler(this.downButton_Click);
            // 
            // upButton
            // 
            resources.ApplyResources(this.upButton, "upButton");
            this.upButton.Image = Resources.upArrow;
            this.upButton.Name = "upButton";
            this.upButton.UseVisualStyleBackColor = true;
            this.upButton.Click += new EventHandler(this.upButton_Click);
            // 
            // configureButton2
            // 
            resources.ApplyResources(this.configureButton2, "configureButton2");
            this.configureButton2.Name = "configureButton2";
            this.configureButton2.UseVisualStyleBackColor = true;
            this.configureButton2.Click += new EventHandler(this.configureButton2_Click);
            // 
            // seriesUpDown
            // 
            resources.ApplyResources(this.seriesUpDown, "seriesUpDown");
            this.seriesUpDown.Maximum = 9999;
            this.seriesUpDown.Minimum = 1;
            this.seriesUpDown.Name = "seriesUpDown";
            this.seriesUpDown.Value = 1;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // removeEngineButton
            // 
            resources.ApplyResources(this.removeEngineButton, "removeEngineButton");
            this.removeEngineButton.Image = Resources.upArrow;
            this.removeEngineButton.Name = "removeEngineButton";
            this.removeEngineButton.UseVisualStyleBackColor = true;
            this.removeEngineButton.Click += new EventHandler(this.removeEngineButton_Click);
            // 
            // addEngineButton
            // 
            resources.ApplyResources(this.addEngineButton, "addEngineButton");
            this.addEngineButton.Image = Resources.downArrow;
            this.addEngineButton.Name = "addEngineButton";
            this.addEngineButton.UseVisualStyleBackColor = true;
            this.addEngineButton.Click += new EventHandler(this.addEngineButton_Click);
            // 
            // participantEngineListBox
            // 
            this.participantEngineListBox.AllowDrop = true;
            this.participantEngineListBox.FormattingEnabled = true;
            resources.ApplyResources(this.participantEngineListBox, "participantEngineListBox");
            this.participantEngineListBox.Name = "participantEngineListBox";
            this.participantEngineListBox.SelectedIndexChanged += new EventHandler(this.participantEngineListBox_SelectedIndexChanged);
            this.participantEngineListBox.DragDrop += new DragEventHandler(this.participantEngineListBox_DragDrop);
            this.participantEngineListBox.DragEnter += new DragEventHandler(this.participantEngineListBox_DragEnter);
            this.participantEngineListBox.DragOver += new DragEventHandler(this.participantEngineListBox_DragOver);
            this.participantEngineListBox.DragLeave += new EventHandler(this.participantEngineListBox_DragLeave);
            this.participantEngineListBox.MouseDown += new MouseEventHandler(this.participantEngineListBox_MouseDown);
            this.participantEngineListBox.MouseMove += new MouseEventHandler(this.participantEngineListBox_MouseMove);
            this.participantEngineListBox.MouseUp += new MouseEventHandler(this.participantEngineListBox_MouseUp);
            // 
            // availableEngineListBox
            // 
            this.availableEngineListBox.AllowDrop = true;
            this.availableEngineListBox.FormattingEnabled = true;
            resources.ApplyResources(this.availableEngineListBox, "availableEngineListBox");
            this.availableEngineListBox.Name = "availableEngineListBox";
            this.availableEngineListBox.SelectedIndexChanged += new EventHandler(this.availableEngineListBox_SelectedIndexChanged);
            this.availableEngineListBox.DragDrop += new DragEventHandler(this.availableEngineListBox_DragDrop);
            this.availableEngineListBox.DragEnter += new DragEventHandler(this.availableEngineListBox_DragEnter);
            this.availableEngineListBox.MouseDown += new MouseEventHandler(this.availableEngineListBox_MouseDown);
            this.availableEngineListBox.MouseMove += new MouseEventHandler(this.availableEngineListBox_MouseMove);
            this.availableEngineListBox.MouseUp += new MouseEventHandler(this.availableEngineListBox_MouseUp);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.configureButton);
            this.groupBox1.Controls.Add(this.engineComboBox);
            this.groupBox1.Controls.Add(this.gauntletRadioButton);
            this.groupBox1.Controls.Add(this.roundRobinRadioButton);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // configureButton
            // 
            resources.ApplyResources(this.configureButton, "configureButton");
            this.configureButton.Name = "configureButton";
            this.configureButton.UseVisualStyleBackColor = true;
            this.configureButton.Click += new EventHandler(this.configureButton_Click);
            // 
            // engineComboBox
            // 
            this.engineComboBox.DropDownHeight = 600;
            this.engineComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.engineComboBox, "engineComboBox");
            this.engineComboBox.FormattingEnabled = true;
            this.engineComboBox.Name = "engineComboBox";
            this.engineComboBox.SelectedIndexChanged += new EventHandler(this.engineComboBox_SelectedIndexChanged);
            // 
            // gauntletRadioButton
            // 
            resources.ApplyResources(this.gauntletRadioButton, "gauntletRadioButton");
            this.gauntletRadioButton.Name = "gauntletRadioButton";
            this.gauntletRadioButton.TabStop = true;
            this.gauntletRadioButton.UseVisualStyleBackColor = true;
            this.gauntletRadioButton.CheckedChanged += new EventHandler(this.gauntletRadioButton_CheckedChanged);
            // 
            // roundRobinRadioButton
            // 
            resources.ApplyResources(this.roundRobinRadioButton, "roundRobinRadioButton");
            this.roundRobinRadioButton.Checked = true;
            this.roundRobinRadioButton.Name = "roundRobinRadioButton";
            this.roundRobinRadioButton.TabStop = true;
            this.roundRobinRadioButton.UseVisualStyleBackColor = true;
            this.roundRobinRadioButton.CheckedChanged += new EventHandler(this.roundRobinRadioButton_CheckedChanged);
            // 
            // tabPage2
            // 
            this.tabPage2.BackColor = SystemColors.Control;
            this.tabPage2.Controls.Add(this.pairListView);
            this.tabPage2.Controls.Add(this.roundListBox);
            resources.ApplyResources(this.tabPage2, "tabPage2");
            this.tabPage2.Name = "tabPage2";
            // 
            // pairListView
            // 
            this.pairListView.Columns.AddRange(new ColumnHeader[] {
                this.engine1Header,
                this.engine2Header});
            this.pairListView.FullRowSelect = true;
            resources.ApplyResources(this.pairListView, "pairListView");
            this.pairListView.MultiSelect = false;
            this.pairListView.Name = "pairListView";
            this.pairListView.UseCompatibleStateImageBehavior = false;
            this.pairListView.View = View.Details;
            // 
            // engine1Header
            // 
            resources.ApplyResources(this.engine1Header, "engine1Header");
            // 
            // engine2Header
            // 
            resources.ApplyResources(this.engine2Header, "engine2Header");
            // 
            // roundListBox
            // 
            this.roundListBox.FormattingEnabled = true;
            resources.ApplyResources(this.roundListBox, "roundListBox");
            this.roundListBox.Name = "roundListBox";
            this.roundListBox.SelectedIndexChanged += new EventHandler(this.roundListBox_SelectedIndexChanged);
            // 
            // TournamentForm
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TournamentForm";
            this.FormClosed += new FormClosedEventHandler(this.TournamentForm_FormClosed);
            this.tabControl.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            ((ISupportInitialize)(this.seriesUpDown)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
