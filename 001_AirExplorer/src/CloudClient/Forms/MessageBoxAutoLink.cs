/*
 * Shows a modal message box in which every http, https or ftp URL in the message is a clickable
 * link. The static Show method builds the form, runs ShowDialog and disposes the form afterwards.
 * The constructor finds URLs with a regex and registers each one as a LinkLabel link whose data is
 * the URL text. Clicking a link passes that text to Process.Start.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace CloudClient.Forms
{
    public class MessageBoxAutoLink : Form
    {
        public static DialogResult Show(string title, string message, Bitmap icon)
        {
            // The using block disposes the form once the dialog returns, so callers only get the
            // DialogResult.
            using (MessageBoxAutoLink form = new MessageBoxAutoLink(title, message, icon))
                return form.ShowDialog();
        }
        public MessageBoxAutoLink(string title, string message, Bitmap icon)
        {
            InitializeComponent();
            Text = title;
            // A null icon falls back to the system exclamation icon.
            pictureBox1.Image = (icon!=null)?icon:SystemIcons.Exclamation.ToBitmap();
            linkLabel1.Text = message;
            button1.Text = Localization2.Localizer.GetInstance().Translate(@"OK");

            // The "&amp;" inside the class only adds the characters a, m, p and ; to the allowed
            // set. The final class leaves out '.' and ',' so punctuation after a URL stays outside
            // the link.
            Regex myRegex = new Regex(@"((http|ftp|https):\/\/[\w\-_]+(\.[\w\-_]+)+([\w\-\.,@?^=%&amp;:/~\+#]*[\w\-\@?^=%&amp;/~\+#])?)",
              RegexOptions.Compiled | RegexOptions.IgnoreCase);

            System.Text.RegularExpressions.MatchCollection matches = myRegex.Matches(message);
            int lastIndex = 0;
            foreach (Match match in matches)
            {
                int index = message.IndexOf(match.Value, lastIndex);
                // A match that isn't found from lastIndex onward is skipped instead of adding a
                // link at -1.
                if (index >= 0)
                {
                    linkLabel1.Links.Add(index, match.Value.Length, match.Value);
                    lastIndex = index + match.Value.Length;
                }
            }
        }
        void Link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Any failure to launch the link, including a null LinkData, is swallowed so the
                // dialog stays open.
                System.Diagnostics.Process.Start(e.Link.LinkData as string);
            }
            catch { }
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
            tableLayoutPanel1 = new TableLayoutPanel();
            pictureBox1 = new PictureBox();
            linkLabel1 = new LinkLabel();
            button1 = new Button();
            tableLayoutPanel1.SuspendLayout();
            ((ISupportInitialize)pictureBox1).BeginInit();
            SuspendLayout();
            tableLayoutPanel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tableLayoutPanel1.Controls.Add(pictureBox1, 0, 0);
            tableLayoutPanel1.Controls.Add(linkLabel1, 1, 0);
            tableLayoutPanel1.Controls.Add(button1, 1, 1);
            tableLayoutPanel1.Location = new Point(13, 13);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
            tableLayoutPanel1.Size = new Size(429, 83);
            tableLayoutPanel1.TabIndex = 0;
            pictureBox1.Location = new Point(3, 3);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(32, 32);
            pictureBox1.TabIndex = 0;
            pictureBox1.TabStop = false;
            linkLabel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            linkLabel1.LinkArea = new LinkArea(0, 0);
            linkLabel1.Location = new Point(41, 0);
            linkLabel1.Name = "linkLabel1";
            linkLabel1.Padding = new Padding(0, 5, 0, 0);
            linkLabel1.Size = new Size(385, 54);
            linkLabel1.TabIndex = 1;
            linkLabel1.Text = "linkLabel1";
            linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(Link_LinkClicked);
            button1.Anchor = AnchorStyles.Bottom;
            tableLayoutPanel1.SetColumnSpan(button1, 2);
            button1.DialogResult = DialogResult.OK;
            button1.Location = new Point(175, 57);
            button1.Name = "button1";
            button1.Size = new Size(79, 23);
            button1.TabIndex = 2;
            button1.Text = "button1";
            button1.UseVisualStyleBackColor = true;
            AcceptButton = button1;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Window;
            ClientSize = new Size(454, 104);
            Controls.Add(tableLayoutPanel1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "MessageBoxAutoLink";
            StartPosition = FormStartPosition.CenterParent;
            Text = "MessageBoxAutoLink";
            tableLayoutPanel1.ResumeLayout(false);
            ((ISupportInitialize)pictureBox1).EndInit();
            ResumeLayout(false);
        }

        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private PictureBox pictureBox1;
        private LinkLabel linkLabel1;
        private Button button1;
    }
}
