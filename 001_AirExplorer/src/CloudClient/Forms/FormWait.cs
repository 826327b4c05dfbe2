/*
 * A waiting dialog that shows a title, a message, a spinning marquee ring and a Cancel button. It
 * closes when Cancel is clicked, when its timer ticks, or when another thread calls ExternalClose.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace CloudClient.Forms
{
    public class FormWait : Form
    {
		bool _externalClosed;

        public FormWait(string title, string message)
        {
            InitializeComponent();
            Text = title;
            label1.Text = message;
			_externalClosed = false;
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

		public void ExternalClose()
		{
			// The flag is checked and set under the lock, so only the first of several concurrent
			// callers goes on to close the form; later calls return at once.
			lock (this)
			{
				if (_externalClosed)
					return;
				_externalClosed = true;
			}
			try
			{
				// Invoke runs Close on the UI thread and blocks the calling thread until it has
				// run.
				Invoke(new MethodInvoker(() => Close()));
			}
			catch (InvalidOperationException)
			{
				// The form was already closed by another path and its handle is gone.
			}
		}

		private void timerTick_Tick(object sender, EventArgs e)
		{
			// The timer is disabled first so it cannot tick again while the form is closing.
			timerTick.Enabled = false;
			Close();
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
			components = new Container();
			buttonCancel = new Button();
			circularProgressBar1 = new CircularProgressBar.CircularProgressBar();
			label1 = new Label();
			timerTick = new System.Windows.Forms.Timer(components);
			SuspendLayout();
			buttonCancel.Location = new Point(151, 162);
			buttonCancel.Name = "buttonCancel";
			buttonCancel.Size = new Size(75, 23);
			buttonCancel.TabIndex = 0;
			buttonCancel.Text = "Cancel";
			buttonCancel.UseVisualStyleBackColor = true;
			buttonCancel.Click += new EventHandler(buttonCancel_Click);
			circularProgressBar1.AnimationFunction = WinFormAnimation.KnownAnimationFunctions.Liner;
			circularProgressBar1.AnimationSpeed = 500;
			circularProgressBar1.BackColor = Color.Transparent;
			circularProgressBar1.Font = new Font("Microsoft Sans Serif", 72f, FontStyle.Bold);
			circularProgressBar1.ForeColor = Color.FromArgb(64, 64, 64);
			circularProgressBar1.InnerColor = Color.FromArgb(224, 224, 224);
			circularProgressBar1.InnerMargin = 2;
			circularProgressBar1.InnerWidth = -1;
			circularProgressBar1.Location = new Point(140, 54);
			circularProgressBar1.MarqueeAnimationSpeed = 2000;
			circularProgressBar1.Name = "circularProgressBar1";
			circularProgressBar1.OuterColor = Color.Gray;
			circularProgressBar1.OuterMargin = -25;
			circularProgressBar1.OuterWidth = 26;
			circularProgressBar1.ProgressColor = Color.CornflowerBlue;
			circularProgressBar1.ProgressWidth = 25;
			circularProgressBar1.SecondaryFont = new Font("Microsoft Sans Serif", 36f);
			circularProgressBar1.Size = new Size(90, 90);
			circularProgressBar1.StartAngle = 270;
			circularProgressBar1.Style = ProgressBarStyle.Marquee;
			circularProgressBar1.SubscriptColor = Color.FromArgb(166, 166, 166);
			circularProgressBar1.SubscriptMargin = new Padding(10, -35, 0, 0);
			circularProgressBar1.SubscriptText = ".23";
			circularProgressBar1.SuperscriptColor = Color.FromArgb(166, 166, 166);
			circularProgressBar1.SuperscriptMargin = new Padding(10, 35, 0, 0);
			circularProgressBar1.SuperscriptText = "°C";
			circularProgressBar1.TabIndex = 1;
			circularProgressBar1.TextMargin = new Padding(8, 8, 0, 0);
			circularProgressBar1.Value = 68;
			label1.Location = new Point(13, 13);
			label1.Name = "label1";
			label1.Size = new Size(359, 38);
			label1.TabIndex = 2;
			label1.Text = "label1";
			label1.TextAlign = ContentAlignment.MiddleCenter;
			timerTick.Interval = 1000;
			timerTick.Tick += new EventHandler(timerTick_Tick);
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(384, 192);
			Controls.Add(label1);
			Controls.Add(circularProgressBar1);
			Controls.Add(buttonCancel);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "FormWait";
			StartPosition = FormStartPosition.CenterParent;
			Text = "Wait";
			ResumeLayout(false);
		}

		private IContainer components;
		private Button buttonCancel;
		private CircularProgressBar.CircularProgressBar circularProgressBar1;
		private Label label1;
		private System.Windows.Forms.Timer timerTick;
    }
}
