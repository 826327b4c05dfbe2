/*
 * A WinForms control shows the total, free and used space of the provider held by a
 * DefinitionTokenizer, with a ring giving the free share as a percentage. QueryList stores that
 * object and redraws the labels at once. At most once per 15 seconds it also sets the ring to
 * marquee, registers OnQuotaUpdated through a BridgeObserverWriter and calls PublishGetter.
 * OnQuotaUpdated redraws the labels again. UpdateLabels reads _cloud, so QueryList must run before
 * any redraw.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using WinFormAnimation;
using CircularProgressBar;
using Renci.Common;
using AirExplorer.Listeners;
using Renci.Writers;
using AirExplorer.Filter;
using Renci.Instances;

namespace Renci.Schemes
{
    /// <summary>
    /// User control that represents disk size progress bar.
    /// </summary>
    public class ProductObserverSchema : UserControl
    {
        private System.DateTime _lastRefresh;
        private DefinitionTokenizer _cloud;

        internal void QueryList(DefinitionTokenizer cloud)
        {
            _cloud = cloud;

            UpdateLabels();

            // _lastRefresh starts at MinValue, so the first call always passes this check. A call
            // 10 seconds after a refresh skips the request and only redraws the labels.
            if (System.DateTime.Now - _lastRefresh > new System.TimeSpan(0, 0, 15))
            {
                _lastRefresh = System.DateTime.Now;

                this.circularProgressBar1.Text = "";
                // The marquee style shows that a request is pending, and the empty text hides the
                // old percentage. UpdateLabels sets the style back to Continuous.
                this.circularProgressBar1.Style = ProgressBarStyle.Marquee;

                cloud.ConnectAuthentication(new BridgeObserverWriter(OnQuotaUpdated));
                cloud.PublishGetter();
            }
        }

        private void OnQuotaUpdated()
        {
            // Resetting the time here makes the 15 second window count from the answer, not from
            // the request.
            _lastRefresh = System.DateTime.Now;

            _cloud.InvokeAuthentication(new BridgeObserverWriter(OnQuotaUpdated));

            UpdateLabels();
        }

        /// <summary>
        /// Creates new instance of <see cref="ProductObserverSchema"/>.
        /// </summary>
        public ProductObserverSchema()
        {
            InitializeComponent();

            // MinValue makes the first QueryList start a request at once.
            _lastRefresh = System.DateTime.MinValue;

            // The legend swatches copy the ring colours: the outer ring stands for used space and
            // the progress arc for free space.
            panelUsed.BackColor = circularProgressBar1.OuterColor;
            panelFree.BackColor = circularProgressBar1.ProgressColor;
            this.circularProgressBar1.ForeColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy;
            circularProgressBar1.InnerColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
            this.linkLabelMoreSpace.Text = RuleListenerFilter.MoveTest().InterruptTest("GETMORESPACE");
        }

        private void UpdateLabels()
        {
            if (this.InvokeRequired)
            {
                // Invoke waits until the UI thread has run the redraw. There InvokeRequired is
                // false, so the method does not loop.
                this.Invoke(new MethodInvoker(this.UpdateLabelsOnUiThread));
                return;
            }

            this.circularProgressBar1.Style = ProgressBarStyle.Continuous;
            labelTotal.Text = RuleListenerFilter.MoveTest().InterruptTest("TOTAL") + ": " + FacadeIdentifier.FillIndexer(_cloud.Provider.Quota);
            labelFree.Text = RuleListenerFilter.MoveTest().InterruptTest("SPACEFREE") + ": " + FacadeIdentifier.FillIndexer(_cloud.Provider.Available);
            labelUsed.Text = RuleListenerFilter.MoveTest().InterruptTest("SPACEUSED") + ": " + FacadeIdentifier.FillIndexer(_cloud.Provider.Quota - _cloud.Provider.Available);

            try
            {
                // The ring shows the free share. For example, Available 40 and Quota 160 give
                // 40*100/160 = 25, shown as "25%". A Quota of 0 gives 0 and avoids a division by
                // zero. Any exception here is swallowed, so the bar keeps its earlier value and
                // text.
                this.circularProgressBar1.Value = _cloud.Provider.Quota > 0 ? (int) (_cloud.Provider.Available*100/_cloud.Provider.Quota) : 0;
                this.circularProgressBar1.Text = this.circularProgressBar1.Value.ToString() + "%";
            }
            catch
            {
            }
        }

        private void linkLabelMoreSpace_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // A null provider name is sent as an empty string. The name is escaped before it
                // goes into the query string. Any failure to start the process is ignored.
                System.Diagnostics.Process.Start("https://www.cloud-vendor.example/checkversion/getMoreSpace.php?cloud=" + Uri.EscapeDataString(_cloud.Provider.Name ?? ""));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Releases all resources used by this <see cref="ProductObserverSchema"/>.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            labelTotal = new Label();
            labelFree = new Label();
            labelUsed = new Label();
            linkLabelMoreSpace = new LinkLabel();
            circularProgressBar1 = new CircularProgressBar.CircularProgressBar();
            panelUsed = new Panel();
            panelFree = new Panel();
            this.SuspendLayout();
            // 
            // labelTotal
            // 
            labelTotal.AutoSize = true;
            labelTotal.Location = new System.Drawing.Point(76, 3);
            labelTotal.Name = "labelTotal";
            labelTotal.Size = new System.Drawing.Size(67, 13);
            labelTotal.TabIndex = 1;
            labelTotal.Text = @"Total: 15 GB";
            // 
            // labelFree
            // 
            labelFree.AutoSize = true;
            labelFree.Location = new System.Drawing.Point(95, 51);
            labelFree.Name = "labelFree";
            labelFree.Size = new System.Drawing.Size(58, 13);
            labelFree.TabIndex = 2;
            labelFree.Text = @"Free: 4 GB";
            // 
            // labelUsed
            // 
            labelUsed.AutoSize = true;
            labelUsed.Location = new System.Drawing.Point(95, 26);
            labelUsed.Name = "labelUsed";
            labelUsed.Size = new System.Drawing.Size(68, 13);
            labelUsed.TabIndex = 3;
            labelUsed.Text = @"Used: 11 GB";
            // 
            // linkLabelMoreSpace
            // 
            linkLabelMoreSpace.Cursor = System.Windows.Forms.Cursors.Hand;
            linkLabelMoreSpace.Location = new System.Drawing.Point(6, 70);
            linkLabelMoreSpace.Name = "linkLabelMoreSpace";
            linkLabelMoreSpace.Size = new System.Drawing.Size(190, 17);
            linkLabelMoreSpace.TabIndex = 4;
            linkLabelMoreSpace.TabStop = true;
            linkLabelMoreSpace.Text = "Get more disk space";
            linkLabelMoreSpace.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            linkLabelMoreSpace.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabelMoreSpace_LinkClicked);
            // 
            // circularProgressBar1
            // 
            this.circularProgressBar1.AnimationFunction = KnownAnimationFunctions.Liner;
            this.circularProgressBar1.AnimationSpeed = 500;
            this.circularProgressBar1.BackColor = System.Drawing.Color.Transparent;
            this.circularProgressBar1.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Bold);
            this.circularProgressBar1.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.circularProgressBar1.InnerColor = System.Drawing.Color.FromArgb(224, 224, 224);
            this.circularProgressBar1.InnerMargin = 2;
            this.circularProgressBar1.InnerWidth = 17;
            this.circularProgressBar1.Location = new System.Drawing.Point(9, 3);
            this.circularProgressBar1.MarqueeAnimationSpeed = 2000;
            this.circularProgressBar1.Name = "circularProgressBar1";
            this.circularProgressBar1.OuterColor = System.Drawing.Color.Gray;
            this.circularProgressBar1.OuterMargin = -25;
            this.circularProgressBar1.OuterWidth = 26;
            this.circularProgressBar1.ProgressColor = System.Drawing.Color.FromArgb(152, 204, 253);
            this.circularProgressBar1.ProgressWidth = 25;
            this.circularProgressBar1.SecondaryFont = new Font("Microsoft Sans Serif", 9f);
            this.circularProgressBar1.Size = new System.Drawing.Size(61, 61);
            this.circularProgressBar1.StartAngle = 270;
            this.circularProgressBar1.SubscriptColor = System.Drawing.Color.FromArgb(166, 166, 166);
            this.circularProgressBar1.SubscriptMargin = new System.Windows.Forms.Padding(0);
            this.circularProgressBar1.SubscriptText = "";
            this.circularProgressBar1.SuperscriptColor = System.Drawing.Color.FromArgb(166, 166, 166);
            this.circularProgressBar1.SuperscriptMargin = new System.Windows.Forms.Padding(0);
            this.circularProgressBar1.SuperscriptText = "";
            this.circularProgressBar1.TabIndex = 5;
            this.circularProgressBar1.Text = @"30%";
            this.circularProgressBar1.TextMargin = new System.Windows.Forms.Padding(3, 2, 0, 0);
            this.circularProgressBar1.Value = 68;
            // 
            // panelUsed
            // 
            panelUsed.Location = new System.Drawing.Point(77, 26);
            panelUsed.Name = "panelUsed";
            panelUsed.Size = new System.Drawing.Size(14, 12);
            panelUsed.TabIndex = 6;
            // 
            // panelFree
            // 
            panelFree.Location = new System.Drawing.Point(77, 51);
            panelFree.Name = "panelFree";
            panelFree.Size = new System.Drawing.Size(14, 12);
            panelFree.TabIndex = 7;
            // 
            // DiskSizeControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(panelFree);
            this.Controls.Add(panelUsed);
            this.Controls.Add(circularProgressBar1);
            this.Controls.Add(linkLabelMoreSpace);
            this.Controls.Add(labelUsed);
            this.Controls.Add(labelFree);
            this.Controls.Add(labelTotal);
            this.Name = "DiskSizeControl";
            this.Size = new System.Drawing.Size(199, 101);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region Private fields

        private IContainer components;
        private Label labelTotal;
        private Label labelFree;
        private Label labelUsed;
        private LinkLabel linkLabelMoreSpace;
        private CircularProgressBar.CircularProgressBar circularProgressBar1;
        private Panel panelUsed;
        private Panel panelFree;
        #endregion

        private void UpdateLabelsOnUiThread()
        {
            UpdateLabels();
        }
    }
}
