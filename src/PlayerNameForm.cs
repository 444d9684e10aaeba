/*
 * A dialog builds two labelled text boxes in code to edit the sente and gote names. Once the
 * dialog returns, the caller copies the edited text onto its own labels through SetLabelText. OK
 * and Cancel set DialogResult themselves, and Enter and Escape map to them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Shogidokoro
{
    /// <summary>
    /// 対局者名を変更する画面
    /// </summary>
    public partial class PlayerNameForm : Form
    {
        private TextBox senteTextBox;
        private TextBox goteTextBox;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="senteName">先手の名前</param>
        /// <param name="goteName">後手の名前</param>
        public PlayerNameForm(string senteName, string goteName)
        {
            // The text boxes only exist once this has run, so it must come before the Text
            // assignments.
            InitializeComponent();

            senteTextBox.Text = senteName;
            goteTextBox.Text = goteName;
        }

        private void InitializeComponent()
        {
            Text = "対局者名の変更";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 100);

            senteTextBox = AddTextBox("先手", 12);
            goteTextBox = AddTextBox("後手", 40);

            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.Location = new Point(124, 68);
            okButton.Size = new Size(80, 25);
            okButton.DialogResult = DialogResult.OK;

            Button cancelButton = new Button();
            cancelButton.Text = "キャンセル";
            cancelButton.Location = new Point(212, 68);
            cancelButton.Size = new Size(80, 25);
            cancelButton.DialogResult = DialogResult.Cancel;

            Controls.Add(okButton);
            Controls.Add(cancelButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        private TextBox AddTextBox(string labelText, int y)
        {
            Label label = new Label();
            label.Text = labelText;
            label.AutoSize = true;
            // The label sits 3 pixels lower than its box so that the text lines up with the box's
            // contents.
            label.Location = new Point(12, y + 3);
            TextBox textBox = new TextBox();
            textBox.Location = new Point(60, y);
            textBox.Size = new Size(232, 19);
            Controls.Add(label);
            Controls.Add(textBox);
            return textBox;
        }

        /// <summary>
        /// 入力された名前をラベルに設定する
        /// </summary>
        /// <param name="senteLabel">先手の名前のラベル</param>
        /// <param name="goteLabel">後手の名前のラベル</param>
        public void SetLabelText(Label senteLabel, Label goteLabel)
        {
            // This copies the text whatever the dialog result was; checking that result is left to
            // the caller.
            senteLabel.Text = senteTextBox.Text;
            goteLabel.Text = goteTextBox.Text;
        }
    }
}
