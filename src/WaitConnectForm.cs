/*
 * Shows this computer's IPv4 addresses and the series text while a network game waits for the
 * opponent to connect. The address label grows with the number of addresses, and the series label,
 * the Cancel button and the form height are moved to fit it. Cancel asks MainForm to stop waiting
 * and leaves closing the form to MainForm.
 */
using Shogidokoro.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace Shogidokoro
{
    /// <summary>
    /// 通信対局で相手の接続を待つ間のフォーム (自分のアドレスを表示し、取り消せる)
    /// </summary>
    public partial class WaitConnectForm : Form
    {
        private MainForm mainForm;
        private int seriesGames;

        private Label messageLabel;
        private Label addressLabel;
        private Label seriesLabel;
        private Button cancelButton;

        public WaitConnectForm(MainForm form, int games)
        {
            InitializeComponent();
            mainForm = form;
            seriesGames = games;

            addressLabel.Text = "";
            try
            {
                // Only IPv4 (InterNetwork) addresses are kept, one per line; if the lookup throws,
                // an error box is shown and both labels stay empty.
                IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
                List<string> ipv4List = new List<string>();
                foreach (IPAddress ip in host.AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ipv4List.Add(ip.ToString());
                    }
                }
                addressLabel.Text = string.Join(Environment.NewLine, ipv4List.ToArray());
                seriesLabel.Text = string.Format(Resources.SetAndLogin, seriesGames);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                seriesLabel.Text = "";
            }

            // アドレスの行数に合わせて下の欄を動かす
            seriesLabel.Top = addressLabel.Bottom + 12;
            // The labels are AutoSize, so their Bottom already reflects the number of address
            // lines.
            cancelButton.Top = seriesLabel.Bottom + 12;
            ClientSize = new Size(ClientSize.Width, cancelButton.Bottom + 12);
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // 自分で接続して待ち受けを終わらせる (接続するとMainFormがこのフォームを閉じる)
            cancelButton.Enabled = false;
            // The button is disabled first so that repeated clicks do not call StopWaitConnection
            // again.
            mainForm.StopWaitConnection();
        }

        /// <summary>
        /// ControlBox is off, so the dialog has no title-bar close box, and Cancel is how the user
        /// ends the wait.
        /// </summary>
        private void InitializeComponent()
        {
            this.messageLabel = new Label();
            this.addressLabel = new Label();
            this.seriesLabel = new Label();
            this.cancelButton = new Button();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.AutoSize = true;
            this.messageLabel.Location = new Point(16, 16);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Text = "相手の接続を待っています。このコンピュータのアドレス:";
            // 
            // addressLabel
            // 
            this.addressLabel.AutoSize = true;
            this.addressLabel.Location = new Point(32, 40);
            this.addressLabel.Name = "addressLabel";
            // 
            // seriesLabel
            // 
            this.seriesLabel.AutoSize = true;
            this.seriesLabel.Location = new Point(16, 92);
            this.seriesLabel.Name = "seriesLabel";
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new Point(256, 116);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(88, 23);
            this.cancelButton.Text = "キャンセル";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // WaitConnectForm
            // 
            this.ClientSize = new Size(360, 150);
            this.ControlBox = false;
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.addressLabel);
            this.Controls.Add(this.seriesLabel);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WaitConnectForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "接続待ち";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
