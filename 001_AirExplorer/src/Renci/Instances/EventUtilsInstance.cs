/*
 * Shows a modal message box whose text turns every http, https and ftp address into a clickable
 * link. The static AddState builds the form, shows it, disposes it and returns the button result.
 * The constructor fills in title, icon, text and button caption after FillState has created the
 * controls. It then scans the text with a regex and adds one link per match. A click hands the
 * link's stored address to an external handler, and the Load event passes the form to another
 * external call.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Text.RegularExpressions;
using AirExplorer.Listeners;
using AirExplorer.Filter;

namespace Renci.Instances
{
    public class EventUtilsInstance : Form
    {

        /// <summary>
        /// value is the title, cust the message and third an optional icon. The using block
        /// disposes the form once ShowDialog returns. The result is OK from the button, or Cancel
        /// if the window is closed from its title bar.
        /// </summary>
        public static DialogResult AddState(string value, string cust, System.Drawing.Bitmap third)
        {
            using (EventUtilsInstance form = new EventUtilsInstance(value, cust, third))
                return form.ShowDialog();
        }
        private IContainer _DecoratorSystem;
        private TableLayoutPanel m_ManagerSystem;
        private PictureBox m_MessageSystem;
        private LinkLabel m_WriterSystem;
        private Button m_ProcessSystem;


        /// <summary>
        /// FillState must run first, because every field used below is created there.
        /// </summary>
        public EventUtilsInstance(string title, string cont, System.Drawing.Bitmap comp)
        {
            FillState();

            this.Text = title;
            // A null image falls back to the system exclamation icon.
            m_MessageSystem.Image = comp != null ? comp : SystemIcons.Exclamation.ToBitmap();
            m_WriterSystem.Text = cont;
            m_ProcessSystem.Text = RuleListenerFilter.MoveTest().InterruptTest("OK");

            // Matches http, https and ftp addresses. The class includes the literal characters of
            // "&amp;", so '&', 'a', 'm', 'p' and ';' are allowed in the path. The last character
            // cannot be '.' or ',', so trailing punctuation stays outside the link.
            Regex regex = new Regex(@"((http|ftp|https):\/\/[\w\-_]+(\.[\w\-_]+)+([\w\-\.,@?^=%&amp;:/~\+#]*[\w\-\@?^=%&amp;/~\+#])?)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            MatchCollection matches = regex.Matches(cont);
            int start = 0;
            foreach (Match match in matches)
            {
                int i = cont.IndexOf(match.Value, start);
                // IndexOf returns -1 when the text is not found from start. Such a match is
                // skipped rather than added at a negative position.
                if (i >= 0)
                {
                    // Each link keeps its address as LinkData, which ListState reads back when the
                    // link is clicked.
                    m_WriterSystem.Links.Add(i, match.Value.Length, match.Value);
                    start = i + match.Value.Length;
                }
            }
        }

        /// <summary>
        /// Link click handler. The stored address goes to InstantiateProducer, and any exception it
        /// throws is discarded, so a failed click leaves the dialog open with no message.
        /// </summary>
        private void ListState(object first, LinkLabelLinkClickedEventArgs cfg)
        {
            try
            {
                AuthenticationInterpreterListener.InstantiateProducer(cfg.Link.LinkData as string);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Passes this form and true to OrderException on the object reached through the call
        /// chain, when the form loads.
        /// </summary>
        private void PublishState()
        {
            DicUtilsInstance.SearchIndexer().CalcIndexer().OrderException(this, true);
        }

        private void TestState(object sender, EventArgs counter)
        {
            PublishState();
        }

        /// <summary>
        /// Disposes the container only on an explicit Dispose, then lets Form dispose its controls.
        /// </summary>
        protected override void Dispose(bool injectkey)
        {
            if (injectkey && (_DecoratorSystem != null))
            {
                _DecoratorSystem.Dispose();
            }
            base.Dispose(injectkey);
        }

        /// <summary>
        /// Lays out a two-column table. The icon and link label sit in the first row, and the OK
        /// button, spanning both columns, sits in the second.
        /// </summary>
        void FillState()
        {
            m_ManagerSystem = new TableLayoutPanel();
            m_MessageSystem = new PictureBox();
            m_WriterSystem = new LinkLabel();
            m_ProcessSystem = new Button();
            m_ManagerSystem.SuspendLayout();
            ((ISupportInitialize)(m_MessageSystem)).BeginInit();
            SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            m_ManagerSystem.Anchor = (AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right));
            m_ManagerSystem.ColumnCount = 2;
            m_ManagerSystem.ColumnStyles.Add(new ColumnStyle());
            // The second column takes all remaining width, so the message gets the space beside
            // the fixed-size icon.
            m_ManagerSystem.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            m_ManagerSystem.Controls.Add(m_MessageSystem, 0, 0);
            m_ManagerSystem.Controls.Add(m_WriterSystem, 1, 0);
            m_ManagerSystem.Controls.Add(m_ProcessSystem, 1, 1);
            m_ManagerSystem.Location = new Point(13, 13);
            m_ManagerSystem.Name = "tableLayoutPanel1";
            m_ManagerSystem.RowCount = 2;
            m_ManagerSystem.RowStyles.Add(new RowStyle());
            m_ManagerSystem.RowStyles.Add(new RowStyle());
            m_ManagerSystem.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            m_ManagerSystem.Size = new Size(429, 83);
            m_ManagerSystem.TabIndex = 0;
            // 
            // pictureBox1
            // 
            m_MessageSystem.Location = new Point(3, 3);
            m_MessageSystem.Name = "pictureBox1";
            m_MessageSystem.Size = new Size(32, 32);
            m_MessageSystem.TabIndex = 0;
            m_MessageSystem.TabStop = false;
            // 
            // linkLabel1
            // 
            m_WriterSystem.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
                | AnchorStyles.Left)));
            // The label starts with an empty link area. The clickable ranges are added by the
            // constructor.
            m_WriterSystem.LinkArea = new LinkArea(0, 0);
            m_WriterSystem.Location = new Point(41, 0);
            m_WriterSystem.Name = "linkLabel1";
            m_WriterSystem.Padding = new Padding(0, 5, 0, 0);
            m_WriterSystem.Size = new Size(385, 54);
            m_WriterSystem.TabIndex = 1;
            m_WriterSystem.Text = "linkLabel1";
            m_WriterSystem.LinkClicked += ListState;
            // 
            // button1
            // 
            m_ProcessSystem.Anchor = AnchorStyles.Bottom;
            m_ManagerSystem.SetColumnSpan(m_ProcessSystem, 2);
            // The button closes the dialog with OK without any click handler. With AcceptButton
            // set below, Enter does the same.
            m_ProcessSystem.DialogResult = System.Windows.Forms.DialogResult.OK;
            m_ProcessSystem.Location = new Point(175, 57);
            m_ProcessSystem.Name = "button1";
            m_ProcessSystem.Size = new Size(79, 23);
            m_ProcessSystem.TabIndex = 2;
            m_ProcessSystem.Text = "button1";
            m_ProcessSystem.UseVisualStyleBackColor = true;
            // 
            // MessageBoxAutoLink
            // 
            AcceptButton = m_ProcessSystem;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Window;
            ClientSize = new Size(454, 104);
            Controls.Add(m_ManagerSystem);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "MessageBoxAutoLink";
            StartPosition = FormStartPosition.CenterParent;
            Text = "MessageBoxAutoLink";
            Load += TestState;
            m_ManagerSystem.ResumeLayout(false);
            ((ISupportInitialize)(m_MessageSystem)).EndInit();
            ResumeLayout(false);
        }
    }
}
