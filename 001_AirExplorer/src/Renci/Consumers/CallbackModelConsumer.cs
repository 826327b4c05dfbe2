/*
 * Shows a waiting window with a spinning marquee ring, a message label and a cancel button, and
 * closes it at most once from whichever side gets there first. A bool guarded by lock(this)
 * records that closing has begun. The cancel click sets it and closes directly. CalculateState
 * sets it and marshals Close onto the form's UI thread, or does nothing if the flag was already
 * set. A one-second timer can also close the form, and on Load the form is passed to an external
 * call.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using CircularProgressBar;


namespace Renci.Consumers
{
    public class CallbackModelConsumer:Form
    {
        /// <summary>
        /// True once closing has started, from either the cancel button or CalculateState. It is
        /// read and written only inside lock(this).
        /// </summary>
        private bool exceptionSystem;
        private IContainer m_ParserSystem;
        private Button _MerchantSystem;
        private CircularProgressBar.CircularProgressBar _GetterSystem;
        private Label authenticationSystem;
        private Timer _InvocationSystem;

        /// <summary>
        /// ident becomes the window title and vis the centered message. The flag is cleared so the
        /// first CalculateState call can close the form.
        /// </summary>
        public CallbackModelConsumer(string ident, string vis)
        {
            PostState();

            this.Text = ident;
            authenticationSystem.Text = vis;
            exceptionSystem = false;
            // Replaces the designer caption with what InterruptTest returns for the key "CANCEL".
            _MerchantSystem.Text = AirExplorer.Filter.RuleListenerFilter.MoveTest().InterruptTest("CANCEL");
        }

        /// <summary>
        /// Cancel click. Setting the flag first makes a later CalculateState return early instead
        /// of invoking Close on a form that is already closing.
        /// </summary>
        private void AwakeState(object item, EventArgs connection)
        {
            lock (this)
            {
                exceptionSystem = true;
            }
            Close();
        }

        /// <summary>
        /// Closes the form once, from any thread. The check and set happen under one lock, so two
        /// concurrent callers cannot both pass. For example, after a cancel click the flag is
        /// already true, so this call just returns.
        /// </summary>
        public void CalculateState()
        {
            lock (this)
            {
                if (exceptionSystem)
                    return;
                else
                    exceptionSystem = true;
            }

            // Invoke runs ResetState on the thread that owns the window and waits for it, so the
            // window handle must exist. It is called after the lock is released, since holding the
            // lock here could deadlock if the UI thread were waiting for it in the cancel handler.
            this.Invoke(new MethodInvoker(ResetState));
        }

        /// <summary>
        /// Timer tick. Disabling the timer first stops further ticks before the form closes.
        /// </summary>
        private void StopState(object res, EventArgs token)
        {
            _InvocationSystem.Enabled = false;
            Close();
        }

        /// <summary>
        /// Passes this form and true to OrderException on the object reached through the call
        /// chain.
        /// </summary>
        void StartState()
        {
            Renci.Instances.DicUtilsInstance.SearchIndexer().CalcIndexer().OrderException(this, true);
        }

        void ManageState(object item, EventArgs connection)
        {
            StartState();
        }

        /// <summary>
        /// Disposes the container only on an explicit Dispose, not from a finalizer, then lets Form
        /// dispose its controls.
        /// </summary>
        protected override void Dispose(bool countres)
        {
            if (countres && (m_ParserSystem != null))
            {
                m_ParserSystem.Dispose();
            }
            base.Dispose(countres);
        }

        void PostState()
        {
            m_ParserSystem = new Container();
            _MerchantSystem = new Button();
            _GetterSystem = new CircularProgressBar.CircularProgressBar();
            authenticationSystem = new Label();
            // The timer is created with the container as its owner, so disposing the container
            // also disposes the timer.
            _InvocationSystem = new System.Windows.Forms.Timer(m_ParserSystem);
            SuspendLayout();
            // 
            // buttonCancel
            // 
            _MerchantSystem.Location = new System.Drawing.Point(151, 162);
            _MerchantSystem.Name = "buttonCancel";
            _MerchantSystem.Size = new System.Drawing.Size(75, 23);
            _MerchantSystem.TabIndex = 0;
            _MerchantSystem.Text = "Cancel";
            _MerchantSystem.UseVisualStyleBackColor = true;
            _MerchantSystem.Click += AwakeState;
            // 
            // circularProgressBar1
            // 
            _GetterSystem.AnimationFunction = WinFormAnimation.KnownAnimationFunctions.Liner;
            _GetterSystem.AnimationSpeed = 500;
            _GetterSystem.BackColor = System.Drawing.Color.Transparent;
            _GetterSystem.Font = new System.Drawing.Font("Microsoft Sans Serif", 72F, System.Drawing.FontStyle.Bold);
            _GetterSystem.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            _GetterSystem.InnerColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            _GetterSystem.InnerMargin = 2;
            _GetterSystem.InnerWidth = -1;
            _GetterSystem.Location = new System.Drawing.Point(140, 54);
            _GetterSystem.MarqueeAnimationSpeed = 2000;
            _GetterSystem.Name = "circularProgressBar1";
            _GetterSystem.OuterColor = System.Drawing.Color.Gray;
            _GetterSystem.OuterMargin = -25;
            _GetterSystem.OuterWidth = 26;
            _GetterSystem.ProgressColor = System.Drawing.Color.CornflowerBlue;
            _GetterSystem.ProgressWidth = 25;
            _GetterSystem.SecondaryFont = new System.Drawing.Font("Microsoft Sans Serif", 36F);
            _GetterSystem.Size = new System.Drawing.Size(90, 90);
            _GetterSystem.StartAngle = 270;
            // Marquee style keeps the ring animating without any progress being reported to it.
            _GetterSystem.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            _GetterSystem.SubscriptColor = System.Drawing.Color.FromArgb(((int)(((byte)(166)))), ((int)(((byte)(166)))), ((int)(((byte)(166)))));
            _GetterSystem.SubscriptMargin = new System.Windows.Forms.Padding(10, -35, 0, 0);
            _GetterSystem.SubscriptText = ".23";
            _GetterSystem.SuperscriptColor = System.Drawing.Color.FromArgb(((int)(((byte)(166)))), ((int)(((byte)(166)))), ((int)(((byte)(166)))));
            _GetterSystem.SuperscriptMargin = new System.Windows.Forms.Padding(10, 35, 0, 0);
            _GetterSystem.SuperscriptText = "°C";
            _GetterSystem.TabIndex = 1;
            _GetterSystem.TextMargin = new System.Windows.Forms.Padding(8, 8, 0, 0);
            _GetterSystem.Value = 68;
            // 
            // label1
            // 
            authenticationSystem.Location = new System.Drawing.Point(13, 13);
            authenticationSystem.Name = "label1";
            authenticationSystem.Size = new System.Drawing.Size(359, 38);
            authenticationSystem.TabIndex = 2;
            authenticationSystem.Text = "label1";
            authenticationSystem.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // timer1
            // 
            _InvocationSystem.Interval = 1000;
            _InvocationSystem.Tick += StopState;
            // 
            // Wait
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(384, 192);
            Controls.Add(authenticationSystem);
            Controls.Add(_GetterSystem);
            Controls.Add(_MerchantSystem);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            this.Name = "FormWait";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Wait";
            Load += ManageState;
            ResumeLayout(false);
        }

        /// <summary>
        /// Runs on the UI thread, reached through CalculateState's Invoke.
        /// </summary>
        void ResetState()
        {
            Close();
        }

    }
}
