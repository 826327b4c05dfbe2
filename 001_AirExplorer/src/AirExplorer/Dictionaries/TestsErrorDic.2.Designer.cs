using CloudClient.Properties;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace AirExplorer.Dictionaries
{
    partial class TestsErrorDic
    {
        /// <summary> Required designer variable. </summary>
        private IContainer components;

        /// <summary> Clean up any resources being used. </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> Required method for Designer support - do not modify the contents of this method with the code editor. </summary>
        private void InitializeComponent()
        {
            this.labelServer = new Label();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.textBoxPassword = new TextBox();
            this.textBoxUser = new TextBox();
            this.labelPassword = new Label();
            this.labelUser = new Label();
            this.labelDomain = new Label();
            this.comboBoxEndPoint = new ComboBox();
            this.linkLabelHelp = new LinkLabel();
            this.checkBoxBucket = new CheckBox();
            this.labelBucket = new Label();
            this.comboBoxBucket = new ComboBox();
            this.buttonBuckets = new Button();
            this.checkBoxPathStyle = new CheckBox();
            this.SuspendLayout();
            // 
            // labelServer
            // 
            this.labelServer.AutoSize = true;
            this.labelServer.Location = new Point(6, 15);
            this.labelServer.Name = "labelServer";
            this.labelServer.Size = new Size(83, 13);
            this.labelServer.TabIndex = 0;
            this.labelServer.Text = "REST endpoint:";
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(165, 203);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 7;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;            
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(246, 203);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 8;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new Point(125, 63);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.Size = new Size(196, 20);
            this.textBoxPassword.TabIndex = 6;
            this.textBoxPassword.UseSystemPasswordChar = true;
            // 
            // textBoxUser
            // 
            this.textBoxUser.Location = new Point(125, 37);
            this.textBoxUser.Name = "textBoxUser";
            this.textBoxUser.Size = new Size(196, 20);
            this.textBoxUser.TabIndex = 4;
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new Point(6, 67);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new Size(100, 13);
            this.labelPassword.TabIndex = 5;
            this.labelPassword.Text = "Secret Access Key:";
            // 
            // labelUser
            // 
            this.labelUser.AutoSize = true;
            this.labelUser.Location = new Point(6, 41);
            this.labelUser.Name = "labelUser";
            this.labelUser.Size = new Size(80, 13);
            this.labelUser.TabIndex = 3;
            this.labelUser.Text = "Access Key ID:";
            // 
            // labelDomain
            // 
            this.labelDomain.AutoSize = true;
            this.labelDomain.Location = new Point(192, 18);
            this.labelDomain.Name = "labelDomain";
            this.labelDomain.Size = new Size(19, 13);
            this.labelDomain.TabIndex = 2;
            this.labelDomain.Text = "    ";
            this.labelDomain.Visible = false;
            // 
            // comboBoxEndPoint
            // 
            this.comboBoxEndPoint.FormattingEnabled = true;
            this.comboBoxEndPoint.Location = new Point(125, 10);
            this.comboBoxEndPoint.Name = "comboBoxEndPoint";
            this.comboBoxEndPoint.Size = new Size(196, 21);
            this.comboBoxEndPoint.TabIndex = 1;
            // 
            // linkLabelHelp
            // 
            this.linkLabelHelp.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.linkLabelHelp.AutoSize = true;
            this.linkLabelHelp.Cursor = Cursors.Hand;
            this.linkLabelHelp.Location = new Point(9, 181);
            this.linkLabelHelp.Name = "linkLabelHelp";
            this.linkLabelHelp.Size = new Size(29, 13);
            this.linkLabelHelp.TabIndex = 9;
            this.linkLabelHelp.TabStop = true;
            this.linkLabelHelp.Text = "Help";
            this.linkLabelHelp.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelHelp_LinkClicked);
            // 
            // checkBoxBucket
            // 
            this.checkBoxBucket.AutoSize = true;
            this.checkBoxBucket.Location = new Point(9, 97);
            this.checkBoxBucket.Name = "checkBoxBucket";
            this.checkBoxBucket.Size = new Size(168, 17);
            this.checkBoxBucket.TabIndex = 10;
            this.checkBoxBucket.Text = "Connecto to a specific bucket";
            this.checkBoxBucket.UseVisualStyleBackColor = true;
            this.checkBoxBucket.CheckedChanged += new EventHandler(this.checkBoxBucket_CheckedChanged);
            // 
            // labelBucket
            // 
            this.labelBucket.AutoSize = true;
            this.labelBucket.Location = new Point(6, 124);
            this.labelBucket.Name = "labelBucket";
            this.labelBucket.Size = new Size(44, 13);
            this.labelBucket.TabIndex = 11;
            this.labelBucket.Text = "Bucket:";
            // 
            // comboBoxBucket
            // 
            this.comboBoxBucket.Enabled = false;
            this.comboBoxBucket.FormattingEnabled = true;
            this.comboBoxBucket.Location = new Point(125, 121);
            this.comboBoxBucket.Name = "comboBoxBucket";
            this.comboBoxBucket.Size = new Size(154, 21);
            this.comboBoxBucket.TabIndex = 12;
            // 
            // buttonBuckets
            // 
            this.buttonBuckets.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.buttonBuckets.Image = (Image)Resources.refresh16x16;
            this.buttonBuckets.Location = new Point(285, 119);
            this.buttonBuckets.Name = "buttonBuckets";
            this.buttonBuckets.Size = new Size(35, 23);
            this.buttonBuckets.TabIndex = 13;
            this.buttonBuckets.UseVisualStyleBackColor = true;
            this.buttonBuckets.Click += new EventHandler(this.buttonBuckets_Click);
            // 
            // checkBoxPathStyle
            // 
            this.checkBoxPathStyle.AutoSize = true;
            this.checkBoxPathStyle.Location = new Point(9, 155);
            this.checkBoxPathStyle.Name = "checkBoxPathStyle";
            this.checkBoxPathStyle.Size = new Size(189, 17);
            this.checkBoxPathStyle.TabIndex = 14;
            this.checkBoxPathStyle.Text = "Use \"Path style\" addressing model";
            this.checkBoxPathStyle.UseVisualStyleBackColor = true;
            // 
            // FormLoginS3
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(333, 238);
            this.Controls.Add(this.checkBoxPathStyle);
            this.Controls.Add(this.buttonBuckets);
            this.Controls.Add(this.comboBoxBucket);
            this.Controls.Add(this.labelBucket);
            this.Controls.Add(this.checkBoxBucket);
            this.Controls.Add(this.linkLabelHelp);
            this.Controls.Add(this.comboBoxEndPoint);
            this.Controls.Add(this.labelServer);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.textBoxUser);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.labelUser);
            this.Controls.Add(this.labelDomain);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormLoginS3";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "S3 Login";
            this.Load += new EventHandler(this.FormLoginS3_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Label labelServer;
        private Button buttonOK;
        private Button buttonCancel;
        private TextBox textBoxPassword;
        private TextBox textBoxUser;
        private Label labelPassword;
        private Label labelUser;
        private Label labelDomain;
        private ComboBox comboBoxEndPoint;
        private LinkLabel linkLabelHelp;
        private CheckBox checkBoxBucket;
        private Label labelBucket;
        private ComboBox comboBoxBucket;
        private Button buttonBuckets;
        private CheckBox checkBoxPathStyle;
    }
}
