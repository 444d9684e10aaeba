/*
 * Edits an AutoSavePref through a checkbox, a kifu-format combo box and a folder path with a
 * browse button. The constructor copies the pref into the controls, IsValid checks the entered
 * folder, and Adopt writes the controls back into the same pref object. The pref is not touched
 * until Adopt is called. The format and path controls are enabled only while the checkbox is
 * checked.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Shogidokoro
{
    /// <summary>
    /// 対局の棋譜の自動保存を設定するコントロール
    /// </summary>
    public partial class AutoSaveControl : UserControl
    {
        /// <summary>
        /// This is the pref passed to the constructor, and Adopt writes into this same object.
        /// </summary>
        private AutoSavePref autoSavePref;

        private GroupBox groupBox;
        private CheckBox autoSaveCheckBox;
        private TextBox pathTextBox;
        private Button pathButton;
        private ComboBox kifuTypeComboBox;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pref">自動保存の設定</param>
        public AutoSaveControl(AutoSavePref pref)
        {
            InitializeComponent();

            autoSavePref = pref;

            autoSaveCheckBox.Checked = autoSavePref.IsAutoSave;
            pathTextBox.Text = autoSavePref.Path;
            // The combo items are CSA, KIF and PSN at indices 0, 1 and 2, and any type other than
            // CSA or PSN selects KIF.
            if (autoSavePref.KifuType == KifuType.CSA)
            {
                kifuTypeComboBox.SelectedIndex = 0;
            }
            else if (autoSavePref.KifuType == KifuType.PSN)
            {
                kifuTypeComboBox.SelectedIndex = 2;
            }
            else
            {
                kifuTypeComboBox.SelectedIndex = 1;
            }
            // Setting Checked raises CheckedChanged only when the value changes, so an unchecked
            // default with a false pref fires no event. Calling the handler here syncs the enabled
            // state in every case.
            autoSaveCheckBox_CheckedChanged(null, null);
        }

        private void InitializeComponent()
        {
            groupBox = new GroupBox();
            autoSaveCheckBox = new CheckBox();
            pathTextBox = new TextBox();
            pathButton = new Button();
            kifuTypeComboBox = new ComboBox();

            groupBox.Text = "自動保存";
            groupBox.Location = new Point(0, 0);
            groupBox.Size = new Size(300, 76);

            autoSaveCheckBox.Text = "対局棋譜を自動保存する";
            autoSaveCheckBox.Location = new Point(12, 18);
            autoSaveCheckBox.Size = new Size(190, 22);
            autoSaveCheckBox.CheckedChanged += autoSaveCheckBox_CheckedChanged;

            kifuTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            kifuTypeComboBox.Items.AddRange(new object[] { "CSA", "KIF", "PSN" });
            kifuTypeComboBox.Location = new Point(210, 18);
            kifuTypeComboBox.Size = new Size(78, 20);

            pathTextBox.Location = new Point(12, 46);
            pathTextBox.Size = new Size(212, 19);

            pathButton.Text = "参照...";
            pathButton.Location = new Point(228, 43);
            pathButton.Size = new Size(60, 25);
            pathButton.Click += pathButton_Click;

            groupBox.Controls.Add(autoSaveCheckBox);
            groupBox.Controls.Add(kifuTypeComboBox);
            groupBox.Controls.Add(pathTextBox);
            groupBox.Controls.Add(pathButton);
            Controls.Add(groupBox);
            Size = new Size(300, 76);
        }

        private void autoSaveCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            kifuTypeComboBox.Enabled = autoSaveCheckBox.Checked;
            pathTextBox.Enabled = autoSaveCheckBox.Checked;
            pathButton.Enabled = autoSaveCheckBox.Checked;
        }

        private void pathButton_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = Properties.Resources.ChooseSaveLocation;
                // The current text is preselected only if it names an existing folder, and
                // cancelling leaves the text as it was.
                if (Directory.Exists(pathTextBox.Text))
                {
                    dialog.SelectedPath = pathTextBox.Text;
                }
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    pathTextBox.Text = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// 自動保存するときに保存先があるか調べる
        /// </summary>
        /// <returns>正しいかどうか</returns>
        public bool IsValid()
        {
            // When the box is unchecked, any path passes, and nothing here writes to the pref.
            if (autoSaveCheckBox.Checked && !Directory.Exists(pathTextBox.Text))
            {
                MessageBox.Show(Properties.Resources.NoSaveLocation, Properties.Resources.Warning,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 入力された値を設定に取り込む
        /// </summary>
        public void Adopt()
        {
            autoSavePref.IsAutoSave = autoSaveCheckBox.Checked;
            // When auto-save is turned off, the stored path and format are kept unchanged. Index
            // 2, or any index other than 0 and 1, maps to PSN.
            if (autoSavePref.IsAutoSave)
            {
                autoSavePref.Path = pathTextBox.Text;
                if (kifuTypeComboBox.SelectedIndex == 0)
                {
                    autoSavePref.KifuType = KifuType.CSA;
                }
                else if (kifuTypeComboBox.SelectedIndex == 1)
                {
                    autoSavePref.KifuType = KifuType.KIF;
                }
                else
                {
                    autoSavePref.KifuType = KifuType.PSN;
                }
            }
        }
    }
}
