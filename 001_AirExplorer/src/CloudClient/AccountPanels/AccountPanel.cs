/*
 * Shows one account entry as a large icon beside a clickable heading and a smaller name line, for
 * the local computer, for a registered account, or as an add-account prompt when no account is
 * given. SetAccount fills the labels and asks the plugin registry for a provider by the account's
 * provider name to get its icon. It then resizes the panel to fit both text rows. Clicking the
 * heading raises AccountSelected with the last stored account.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AirExplorer.Core;
using Localization2;
using CloudClient.Model;

namespace CloudClient.AccountPanels
{
    internal class AccountPanel : UserControl
    {
        public event AccountSelectedHandler AccountSelected;

        /// <summary>
        /// Set only by SetAccount with a non-null account; ShowMyComputer and the null case leave
        /// the earlier value in place, so a later click reports that value, or null if none was
        /// ever set.
        /// </summary>
        private Account account;

        private IContainer components;

        private PictureBox pictureBoxHost;

        private LinkLabel linkLabelHost;

        private Label labelAccountName;

        private TableLayoutPanel tableLayoutPanel1;

        public AccountPanel()
        {
            InitializeComponent();
        }

        public void ShowMyComputer()
        {
            linkLabelHost.Text = AirExplorer.NativeMethods.GetSpecialFolderName(Environment.SpecialFolder.MyComputer);
            labelAccountName.Text = "";
            pictureBoxHost.Image = IconProvider.GetInstance().GetIcon(".MYCOMPUTER", IconSize.Large).ToBitmap();
        }

        /// <summary>
        /// Returns false only when no provider plugin matches the account's provider name; the
        /// labels are still filled and the earlier icon stays. A null account shows the
        /// registration prompt and returns true.
        /// </summary>
        public bool SetAccount(Account newAccount)
        {
            bool result = true;
            if (newAccount == null)
            {
                linkLabelHost.Text = Localizer.GetInstance().Translate("REGISTERACCOUNT");
                labelAccountName.Text = "";
                pictureBoxHost.Image = CloudClient.Properties.Resources.GetAddAccountImage();
            }
            else
            {
                account = newAccount;
                linkLabelHost.Text = newAccount.Provider;
                labelAccountName.Text = newAccount.DisplayName;
                ICloudProvider cloudProvider = Kernel.Instance.Plugins.CreateProvider(newAccount.Provider);
                if (cloudProvider != null)
                {
                    pictureBoxHost.Image = cloudProvider.Icon32x32;
                }
                else
                {
                    result = false;
                }
            }
            // Height follows the two text rows plus 4 pixels; with the designer sizes that is 21 +
            // 13 + 4 = 38.
            Height = linkLabelHost.Height + labelAccountName.Height + 4;
            return result;
        }

        private void LinkLabelHost_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            AccountSelected?.Invoke(account);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            pictureBoxHost = new PictureBox();
            linkLabelHost = new LinkLabel();
            labelAccountName = new Label();
            tableLayoutPanel1 = new TableLayoutPanel();
            ((ISupportInitialize)pictureBoxHost).BeginInit();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();
            pictureBoxHost.Location = new Point(3, 3);
            pictureBoxHost.Name = "pictureBoxHost";
            tableLayoutPanel1.SetRowSpan(pictureBoxHost, 2);
            pictureBoxHost.Size = new Size(32, 32);
            pictureBoxHost.SizeMode = PictureBoxSizeMode.CenterImage;
            pictureBoxHost.TabIndex = 0;
            pictureBoxHost.TabStop = false;
            linkLabelHost.Dock = DockStyle.Top;
            linkLabelHost.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 0);
            linkLabelHost.LinkBehavior = LinkBehavior.NeverUnderline;
            linkLabelHost.Location = new Point(41, 0);
            linkLabelHost.Name = "linkLabelHost";
            linkLabelHost.Size = new Size(307, 21);
            linkLabelHost.TabIndex = 1;
            linkLabelHost.TabStop = true;
            linkLabelHost.Text = "Dropbox";
            linkLabelHost.LinkClicked += new LinkLabelLinkClickedEventHandler(LinkLabelHost_LinkClicked);
            labelAccountName.AutoSize = true;
            labelAccountName.Dock = DockStyle.Top;
            labelAccountName.Location = new Point(41, 21);
            labelAccountName.Name = "labelAccountName";
            labelAccountName.Size = new Size(307, 13);
            labelAccountName.TabIndex = 2;
            labelAccountName.Text = "Account name";
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tableLayoutPanel1.Controls.Add(linkLabelHost, 1, 0);
            tableLayoutPanel1.Controls.Add(pictureBoxHost, 0, 0);
            tableLayoutPanel1.Controls.Add(labelAccountName, 1, 1);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.Size = new Size(351, 45);
            tableLayoutPanel1.TabIndex = 3;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tableLayoutPanel1);
            Name = "PanelAccount";
            Size = new Size(351, 45);
            ((ISupportInitialize)pictureBoxHost).EndInit();
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
        }
    }
}
