/*
 * Shows an account's storage quota as total, used and free labels plus a circular gauge.
 * SetAccount draws the cached figures at once, and if 15 seconds have passed since the last
 * refresh it shows a marquee, subscribes to the account's QuotaChanged event and asks for new
 * figures. OnQuotaChanged unsubscribes and redraws, and UpdateDisplay re-runs itself on the UI
 * thread when called from another thread.
 */
using Localization2;
using StringUtils;
using System;
using System.ComponentModel;
using System.Windows.Forms;
namespace CloudClient.Forms
{
	public class DiskSizeControl : UserControl
	{
		/// <summary>
		/// Starting at MinValue means the first SetAccount call always passes the 15-second check.
		/// </summary>
		private DateTime lastRefresh;
		private AirExplorer.Core.AccountManager account;
		private IContainer components;
		private Label labelTotal;
		private Label labelFree;
		private Label labelUsed;
		private LinkLabel linkLabelMoreSpace;
		private CircularProgressBar.CircularProgressBar circularProgressBar1;
		private Panel panelUsed;
		private Panel panelFree;
		public DiskSizeControl()
		{
			this.InitializeComponent();
			this.lastRefresh = DateTime.MinValue;
			this.panelUsed.BackColor = this.circularProgressBar1.OuterColor;
			this.panelFree.BackColor = this.circularProgressBar1.ProgressColor;
			this.linkLabelMoreSpace.Text = Localizer.GetInstance().Translate("GETMORESPACE");
		}
		internal void SetAccount(AirExplorer.Core.AccountManager manager)
		{
			this.account = manager;
			this.UpdateDisplay();
			if (DateTime.Now - this.lastRefresh > new TimeSpan(0, 0, 15))
			{
				this.lastRefresh = DateTime.Now;
				this.circularProgressBar1.Text = "";
				this.circularProgressBar1.Style = ProgressBarStyle.Marquee;
				// The handler is added only when a refresh is requested, and OnQuotaChanged
				// removes it again, so one subscription serves one answer.
				manager.QuotaChanged += new QuotaChangedHandler(this.OnQuotaChanged);
				manager.RefreshQuota();
			}
		}
		private void OnQuotaChanged()
		{
			// Restarting the window here means the 15 seconds count from when the figures arrived.
			this.lastRefresh = DateTime.Now;
			this.account.QuotaChanged -= new QuotaChangedHandler(this.OnQuotaChanged);
			this.UpdateDisplay();
		}
		private void UpdateDisplay()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(this.InvokeUpdateDisplay));
				return;
			}
			this.circularProgressBar1.Style = ProgressBarStyle.Continuous;
			this.labelTotal.Text = Localizer.GetInstance().Translate("TOTAL") + ": " + AppInfo.FormatSize(this.account.Provider.Quota);
			this.labelFree.Text = Localizer.GetInstance().Translate("SPACEFREE") + ": " + AppInfo.FormatSize(this.account.Provider.Available);
			this.labelUsed.Text = Localizer.GetInstance().Translate("SPACEUSED") + ": " + AppInfo.FormatSize(this.account.Provider.Quota - this.account.Provider.Available);
			try
			{
				// The gauge shows the free share, using integer division: quota 15 GB with 4 GB
				// available gives 4*100/15 = 26%. A zero quota shows 0. If setting Value throws,
				// the error is swallowed and the percentage text is not updated.
				this.circularProgressBar1.Value = ((this.account.Provider.Quota > 0L) ? ((int)(this.account.Provider.Available * 100L / this.account.Provider.Quota)) : 0);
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
				System.Diagnostics.Process.Start("https://www.cloudtool.example/checkversion/getMoreSpace.php?cloud=" + Uri.EscapeDataString(this.account.Provider.Name ?? ""));
			}
			catch
			{
			}
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			this.labelTotal = new Label();
			this.labelFree = new Label();
			this.labelUsed = new Label();
			this.linkLabelMoreSpace = new LinkLabel();
			this.circularProgressBar1 = new CircularProgressBar.CircularProgressBar();
			this.panelUsed = new Panel();
			this.panelFree = new Panel();
			base.SuspendLayout();
			this.labelTotal.AutoSize = true;
			this.labelTotal.Location = new System.Drawing.Point(76, 3);
			this.labelTotal.Name = "labelTotal";
			this.labelTotal.Size = new System.Drawing.Size(67, 13);
			this.labelTotal.TabIndex = 1;
			this.labelTotal.Text = "Total: 15 GB";
			this.labelFree.AutoSize = true;
			this.labelFree.Location = new System.Drawing.Point(95, 51);
			this.labelFree.Name = "labelFree";
			this.labelFree.Size = new System.Drawing.Size(58, 13);
			this.labelFree.TabIndex = 2;
			this.labelFree.Text = "Free: 4 GB";
			this.labelUsed.AutoSize = true;
			this.labelUsed.Location = new System.Drawing.Point(95, 26);
			this.labelUsed.Name = "labelUsed";
			this.labelUsed.Size = new System.Drawing.Size(68, 13);
			this.labelUsed.TabIndex = 3;
			this.labelUsed.Text = "Used: 11 GB";
			this.linkLabelMoreSpace.Cursor = Cursors.Hand;
			this.linkLabelMoreSpace.Location = new System.Drawing.Point(6, 70);
			this.linkLabelMoreSpace.Name = "linkLabelMoreSpace";
			this.linkLabelMoreSpace.Size = new System.Drawing.Size(190, 17);
			this.linkLabelMoreSpace.TabIndex = 4;
			this.linkLabelMoreSpace.TabStop = true;
			this.linkLabelMoreSpace.Text = "Get more disk space";
			this.linkLabelMoreSpace.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.linkLabelMoreSpace.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelMoreSpace_LinkClicked);
			this.circularProgressBar1.AnimationFunction = WinFormAnimation.KnownAnimationFunctions.Liner;
			this.circularProgressBar1.AnimationSpeed = 500;
			this.circularProgressBar1.BackColor = System.Drawing.Color.Transparent;
			this.circularProgressBar1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9f, System.Drawing.FontStyle.Bold);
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
			this.circularProgressBar1.SecondaryFont = new System.Drawing.Font("Microsoft Sans Serif", 9f);
			this.circularProgressBar1.Size = new System.Drawing.Size(61, 61);
			this.circularProgressBar1.StartAngle = 270;
			this.circularProgressBar1.SubscriptColor = System.Drawing.Color.FromArgb(166, 166, 166);
			this.circularProgressBar1.SubscriptMargin = new Padding(0);
			this.circularProgressBar1.SubscriptText = "";
			this.circularProgressBar1.SuperscriptColor = System.Drawing.Color.FromArgb(166, 166, 166);
			this.circularProgressBar1.SuperscriptMargin = new Padding(0);
			this.circularProgressBar1.SuperscriptText = "";
			this.circularProgressBar1.TabIndex = 5;
			this.circularProgressBar1.Text = "30%";
			this.circularProgressBar1.TextMargin = new Padding(3, 2, 0, 0);
			this.circularProgressBar1.Value = 68;
			this.panelUsed.Location = new System.Drawing.Point(77, 26);
			this.panelUsed.Name = "panelUsed";
			this.panelUsed.Size = new System.Drawing.Size(14, 12);
			this.panelUsed.TabIndex = 6;
			this.panelFree.Location = new System.Drawing.Point(77, 51);
			this.panelFree.Name = "panelFree";
			this.panelFree.Size = new System.Drawing.Size(14, 12);
			this.panelFree.TabIndex = 7;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			base.Controls.Add(this.panelFree);
			base.Controls.Add(this.panelUsed);
			base.Controls.Add(this.circularProgressBar1);
			base.Controls.Add(this.linkLabelMoreSpace);
			base.Controls.Add(this.labelUsed);
			base.Controls.Add(this.labelFree);
			base.Controls.Add(this.labelTotal);
			base.Name = "DiskSizeControl";
			base.Size = new System.Drawing.Size(199, 101);
			base.ResumeLayout(false);
			base.PerformLayout();
		}
		/// <summary>
		/// Gives Invoke a parameterless delegate that re-enters UpdateDisplay on the UI thread.
		/// </summary>
		private void InvokeUpdateDisplay()
		{
			this.UpdateDisplay();
		}
	}
}
