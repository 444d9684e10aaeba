/*
 * Builds an engine-settings dialog from an engine's USI option list. The engine's USI_Ponder and
 * USI_Hash entries set the fixed controls at the top. Each other option becomes a panel in a
 * two-column grid inside a scrolling panel. Every option that carries a value is recorded with its
 * control in two parallel lists. On OK those pairs become "setoption" commands, headed by Ponder
 * and Hash, which are sent to the running engine process if it is still alive and then stored on
 * the engine. Button options are not in the lists: they send a valueless setoption at the moment
 * they are clicked.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Shogidokoro.Properties;

namespace Shogidokoro
{
    /// <summary>
    /// USIオプションの設定画面
    /// </summary>
    public class USIOptionForm : Form
    {
        // 1つのオプションの表示の幅と高さ
        private const int OptionWidth = 300;
        /// <summary>
        /// The layout math in AddOptionControls uses these as the cell size: the column x is (cell
        /// % 2) * OptionWidth and the row y is (cell / 2) * OptionHeight, and a Filename option
        /// takes two cells.
        /// </summary>
        private const int OptionHeight = 30;

        private List<USIOption> usiOptionList;
        private Process process;
        private Engine engine;
        /// <summary>
        /// Filled only when the UI language is Japanese; otherwise it stays null and is passed on
        /// as is to every name lookup.
        /// </summary>
        private Dictionary<string, string> dictionary;

        // 値を送るオプションとその値のコントロール
        private List<USIOption> valueOptionList = new List<USIOption>();
        /// <summary>
        /// Entry i here belongs to entry i of valueOptionList, because AddValueControl appends to
        /// both together; okButton_Click relies on that pairing.
        /// </summary>
        private List<Control> valueControlList = new List<Control>();

        /// <summary>
        /// These fixed controls are always turned into commands on OK, with their designer
        /// defaults, even if the engine listed no USI_Ponder or USI_Hash.
        /// </summary>
        private CheckBox usiPonderCheckBox;
        private Label usiHashLabel;
        private NumericUpDown usiHashUpDown;
        private Panel optionPanel;
        private Button okButton;
        private Button cancelButton;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="optionList">エンジンのUSIオプションのリスト</param>
        /// <param name="proc">起動しているエンジンのプロセス</param>
        /// <param name="eng">エンジン</param>
        public USIOptionForm(List<USIOption> optionList, Process proc, Engine eng)
        {
            usiOptionList = optionList;
            process = proc;
            engine = eng;
            if (Resources.Language.Equals("Japanese"))
            {
                // The dictionary field is passed by ref so the helper can assign it.
                DictionaryUtil.GetJapaneseStringFromConvertFile(engine.Path, ref dictionary);
            }

            // Must run before AddOptionControls, which writes into optionPanel and the fixed top
            // controls created here; the title then gets the engine name put in front of the
            // designer text.
            InitializeComponent();
            Text = engine.NameWithSuffix + " - " + Text;
            AddOptionControls();
        }

        /// <summary>
        /// オプションごとにコントロールを追加する
        /// </summary>
        private void AddOptionControls()
        {
            // Counts the grid cells used so far: cell n sits in column n % 2 and row n / 2.
            int num = 0;
            foreach (USIOption option in usiOptionList)
            {
                // Even when USI_Ponder or USI_Hash has an unexpected type it is skipped, so the
                // designer defaults stay in place.
                if (option.Name.Equals("USI_Ponder"))
                {
                    // USI_Ponderは先頭のチェックボックス
                    if (option.OptionType == USIOptionType.Check)
                    {
                        usiPonderCheckBox.Checked = option.IsOn;
                    }
                    continue;
                }
                if (option.Name.Equals("USI_Hash"))
                {
                    // USI_Hashは先頭の数値
                    if (option.OptionType == USIOptionType.Spin)
                    {
                        // Minimum and Maximum are set before Value, so Value is checked against
                        // the engine's range rather than the designer's 1 to 99999999.
                        usiHashUpDown.Minimum = option.Min;
                        usiHashUpDown.Maximum = option.Max;
                        usiHashUpDown.Value = option.Val;
                    }
                    continue;
                }
                // Options of type None take no cell.
                if (option.OptionType == USIOptionType.None)
                {
                    continue;
                }

                // filenameは横幅いっぱいに表示する
                if (option.OptionType == USIOptionType.Filename && num % 2 == 1)
                {
                    num++;
                }
                Panel panel = new Panel();
                // Example: num = 5 gives x = 300 and y = 60, the right half of the third row.
                panel.Location = new Point((num % 2) * OptionWidth, (num / 2) * OptionHeight);
                panel.Size = new Size(option.OptionType == USIOptionType.Filename ? OptionWidth * 2 : OptionWidth, OptionHeight);
                string text = DictionaryUtil.GetJapaneseString(option.Name, dictionary);

                if (option.OptionType == USIOptionType.Button)
                {
                    Button button = new Button();
                    button.Name = option.Name;
                    button.Text = text;
                    button.Location = new Point(8, 2);
                    button.Size = new Size(OptionWidth - 16, 25);
                    // A local copy of the name is captured by the click handler; button options
                    // are not added to the value lists, so OK sends nothing for them.
                    string optionName = option.Name;
                    button.Click += (s, e) =>
                    {
                        if (process != null && !process.HasExited)
                        {
                            ProcessUtil.SendToEngine(process, "setoption name " + optionName);
                        }
                    };
                    panel.Controls.Add(button);
                }
                else if (option.OptionType == USIOptionType.Check)
                {
                    CheckBox checkBox = new CheckBox();
                    checkBox.Name = option.Name;
                    checkBox.Text = text;
                    checkBox.Checked = option.IsOn;
                    checkBox.Location = new Point(8, 5);
                    checkBox.Size = new Size(OptionWidth - 16, 20);
                    panel.Controls.Add(checkBox);
                    AddValueControl(option, checkBox);
                }
                else
                {
                    Label label = new Label();
                    label.Text = text;
                    label.Location = new Point(8, 6);
                    label.Size = new Size(130, 20);
                    panel.Controls.Add(label);

                    if (option.OptionType == USIOptionType.Spin)
                    {
                        NumericUpDown upDown = new NumericUpDown();
                        upDown.Name = option.Name;
                        upDown.Minimum = option.Min;
                        upDown.Maximum = option.Max;
                        upDown.Value = option.Val;
                        upDown.Location = new Point(140, 5);
                        upDown.Size = new Size(OptionWidth - 150, 20);
                        panel.Controls.Add(upDown);
                        AddValueControl(option, upDown);
                    }
                    else if (option.OptionType == USIOptionType.Combo)
                    {
                        ComboBox comboBox = new ComboBox();
                        comboBox.Name = option.Name;
                        comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                        // Stays 0 when BoxStr matches no entry; if several entries match, the last
                        // one wins.
                        int defIndex = 0;
                        for (int i = 0; i < option.ComboStrList.Count; i++)
                        {
                            // The list shows the translated text, but MakeOptionString maps the
                            // selected index back to ComboStrList, so the raw engine string is
                            // what gets sent.
                            comboBox.Items.Add(DictionaryUtil.GetJapaneseString(option.ComboStrList[i], dictionary));
                            if (option.ComboStrList[i].Equals(option.BoxStr))
                            {
                                defIndex = i;
                            }
                        }
                        comboBox.SelectedIndex = defIndex;
                        comboBox.Location = new Point(140, 4);
                        comboBox.Size = new Size(OptionWidth - 150, 20);
                        panel.Controls.Add(comboBox);
                        AddValueControl(option, comboBox);
                    }
                    else
                    {
                        // string, filename
                        TextBox textBox = new TextBox();
                        textBox.Name = option.Name;
                        textBox.Text = option.BoxStr;
                        textBox.Location = new Point(140, 5);
                        panel.Controls.Add(textBox);
                        AddValueControl(option, textBox);
                        // A String box fits one cell (150 wide); a Filename box is 370 wide and
                        // has a browse button at x = 515 in its 600-wide panel.
                        if (option.OptionType == USIOptionType.String)
                        {
                            textBox.Size = new Size(OptionWidth - 150, 20);
                        }
                        else
                        {
                            textBox.Size = new Size(OptionWidth * 2 - 230, 20);
                            Button button = new Button();
                            button.Text = "参照...";
                            button.Location = new Point(OptionWidth * 2 - 85, 2);
                            button.Size = new Size(75, 25);
                            button.Click += (s, e) =>
                            {
                                // The handler captures this row's textBox, so each browse button
                                // fills only its own field.
                                using (OpenFileDialog dialog = new OpenFileDialog())
                                {
                                    if (dialog.ShowDialog(this) == DialogResult.OK)
                                    {
                                        textBox.Text = dialog.FileName;
                                    }
                                }
                            };
                            panel.Controls.Add(button);
                        }
                    }
                }
                optionPanel.Controls.Add(panel);
                // Advances past the cells taken: two for a Filename, one for the rest.
                num += (option.OptionType == USIOptionType.Filename) ? 2 : 1;
            }

            // オプションの数だけ縦に伸ばす(画面に収まらなければスクロール)
            int height = ((num + 1) / 2) * OptionHeight;
            // Caps the panel at the screen's working height minus 160; past that, AutoScroll shows
            // a scrollbar.
            int maxHeight = Screen.GetWorkingArea(this).Height - 160;
            // Clamped to at least one row, so an engine with no grid options still gets a panel 32
            // high.
            optionPanel.Height = Math.Max(Math.Min(height, maxHeight), OptionHeight) + 2;
            // The form grows to fit the panel; OK and Cancel are bottom-anchored, so they move
            // down with it.
            ClientSize = new Size(ClientSize.Width, optionPanel.Bottom + 45);
        }

        /// <summary>
        /// Records a value-carrying option and its control at the same index in both lists.
        /// </summary>
        private void AddValueControl(USIOption option, Control control)
        {
            valueOptionList.Add(option);
            valueControlList.Add(control);
        }

        /// <summary>
        /// コントロールの値からsetoptionコマンドを作る
        /// </summary>
        private string MakeOptionString(USIOption option, Control control)
        {
            // The cast used for each type matches the control created for that type in
            // AddOptionControls; String and Filename fall to control.Text. Example: a Spin named
            // Threads set to 4 gives "setoption name Threads value 4".
            string value;
            if (option.OptionType == USIOptionType.Check)
            {
                value = ((CheckBox)control).Checked ? "true" : "false";
            }
            else if (option.OptionType == USIOptionType.Spin)
            {
                value = ((NumericUpDown)control).Value.ToString();
            }
            else if (option.OptionType == USIOptionType.Combo)
            {
                // Indexes the raw ComboStrList, not the translated item shown in the box.
                value = option.ComboStrList[((ComboBox)control).SelectedIndex];
            }
            else
            {
                value = control.Text;
            }
            return string.Format("setoption name {0} value {1}", option.Name, value);
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Command order: USI_Ponder, then USI_Hash, then the value options in the engine's
            // list order.
            List<string> list = new List<string>();
            // ポンダー
            list.Add(string.Format("setoption name USI_Ponder value {0}", usiPonderCheckBox.Checked ? "true" : "false"));
            // ハッシュ
            list.Add(string.Format("setoption name USI_Hash value {0}", usiHashUpDown.Value));
            for (int i = 0; i < valueOptionList.Count; i++)
            {
                list.Add(MakeOptionString(valueOptionList[i], valueControlList[i]));
            }

            // Commands go to the engine only while its process is alive, but the list is stored on
            // the engine either way.
            if (process != null && !process.HasExited)
            {
                foreach (string str in list)
                {
                    ProcessUtil.SendToEngine(process, str);
                }
            }

            engine.SetUSIOptionList(list);
            // Setting DialogResult closes the modal dialog with OK.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Fixed top controls default to Ponder on and Hash 256 MB. The option panel starts one row
        /// high and is resized later by AddOptionControls. Enter triggers OK; Esc and Cancel close
        /// with DialogResult.Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.usiPonderCheckBox = new CheckBox();
            this.usiHashLabel = new Label();
            this.usiHashUpDown = new NumericUpDown();
            this.optionPanel = new Panel();
            this.okButton = new Button();
            this.cancelButton = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.usiHashUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // usiPonderCheckBox
            // 
            this.usiPonderCheckBox.Location = new Point(16, 12);
            this.usiPonderCheckBox.Name = "usiPonderCheckBox";
            this.usiPonderCheckBox.Size = new Size(260, 20);
            this.usiPonderCheckBox.Text = "相手の手番中に考える (USI_Ponder)";
            this.usiPonderCheckBox.Checked = true;
            // 
            // usiHashLabel
            // 
            this.usiHashLabel.Location = new Point(300, 14);
            this.usiHashLabel.Name = "usiHashLabel";
            this.usiHashLabel.Size = new Size(160, 20);
            this.usiHashLabel.Text = "ハッシュ(MB) (USI_Hash)";
            // 
            // usiHashUpDown
            // 
            this.usiHashUpDown.Location = new Point(460, 12);
            this.usiHashUpDown.Maximum = 99999999;
            this.usiHashUpDown.Minimum = 1;
            this.usiHashUpDown.Name = "usiHashUpDown";
            this.usiHashUpDown.Size = new Size(130, 20);
            this.usiHashUpDown.Value = 256;
            // 
            // optionPanel
            // 
            this.optionPanel.AutoScroll = true;
            this.optionPanel.BorderStyle = BorderStyle.FixedSingle;
            this.optionPanel.Location = new Point(0, 42);
            this.optionPanel.Name = "optionPanel";
            this.optionPanel.Size = new Size(OptionWidth * 2 + 20, OptionHeight);
            this.optionPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            // 
            // okButton
            // 
            this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.okButton.Location = new Point(OptionWidth * 2 - 150, 82);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 25);
            this.okButton.Text = "OK";
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(OptionWidth * 2 - 65, 82);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 25);
            this.cancelButton.Text = "キャンセル";
            // 
            // USIOptionForm
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(OptionWidth * 2 + 20, 117);
            this.Controls.Add(this.usiPonderCheckBox);
            this.Controls.Add(this.usiHashLabel);
            this.Controls.Add(this.usiHashUpDown);
            this.Controls.Add(this.optionPanel);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "USIOptionForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "エンジン設定";
            ((System.ComponentModel.ISupportInitialize)(this.usiHashUpDown)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
