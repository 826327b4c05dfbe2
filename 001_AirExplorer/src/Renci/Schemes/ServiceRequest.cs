/*
 * A fixed dialog saying a feature needs the Pro version. It has a message label, an icon and an
 * upgrade button that opens the pricing page. The constructor builds the controls and then
 * replaces their design-time texts with localized ones. OrderSpecification can afterwards swap in
 * a specific message.
 */
using System;
using System.Windows.Forms;
using CloudClient;
using Localization2;

namespace Renci.Schemes
{
    internal class ServiceRequest : Form
    {
        private System.ComponentModel.IContainer m_PropertyRequest;
        private Label m_QueueRequest;
        private PictureBox contextRequest;
        private Button rulesRequest;

        public ServiceRequest()
        {
            // The controls must be created first, because the following lines write to their Text
            // properties.
            MapSpecification();

            this.Text = Localizer.GetInstance().Translate("PROREQUIRED");
            this.m_QueueRequest.Text = Localizer.GetInstance().Translate("ONLYPRO");
            this.rulesRequest.Text = Localizer.GetInstance().Translate("PROUPGRADE");
        }

        /// <summary>
        /// Replaces the localized default message. Call it after construction and before showing
        /// the dialog so the new text is what appears.
        /// </summary>
        public void OrderSpecification(string key)
        {
            m_QueueRequest.Text = key;
        }

        /// <summary>
        /// Upgrade button handler. Process.Start with a URL hands it to the system's default
        /// handler, and any failure is swallowed so the dialog stays open.
        /// </summary>
        void StartSpecification(object key, EventArgs second)
        {
            try
            {
                System.Diagnostics.Process.Start(AppInfo.GetPricingUrl());
            }
            catch
            {
            }
        }

        private void InvokeSpecification()
        {
        }

        /// <summary>
        /// Load handler. It only forwards to InvokeSpecification, whose body is empty, so loading
        /// adds nothing beyond the constructor's setup.
        /// </summary>
        private void VisitSpecification(object reference, EventArgs reg)
        {
            InvokeSpecification();
        }

        /// <summary>
        /// Disposes the component container when called from Dispose(), then lets the base Form
        /// release its controls.
        /// </summary>
        protected override void Dispose(bool isinfo)
        {
            if (isinfo && m_PropertyRequest != null)
            {
                m_PropertyRequest.Dispose();
            }
            base.Dispose(isinfo);
        }

        /// <summary>
        /// Designer-style layout. The label, button and window title texts set here are overwritten
        /// by the constructor's localized strings.
        /// </summary>
        private void MapSpecification()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServiceRequest));
            this.m_QueueRequest = new Label();
            this.contextRequest = new PictureBox();
            this.rulesRequest = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.contextRequest)).BeginInit();
            this.SuspendLayout();
            this.m_QueueRequest.Location = new System.Drawing.Point(50, 12);
            this.m_QueueRequest.Name = "labelPro";
            this.m_QueueRequest.Size = new System.Drawing.Size(315, 32);
            this.m_QueueRequest.TabIndex = 0;
            this.m_QueueRequest.Text = "This feature is only available for the Pro version.";
            this.contextRequest.Image = CloudClient.Properties.Resources.pro32x32;
            this.contextRequest.Location = new System.Drawing.Point(12, 12);
            this.contextRequest.Name = "pictureBox1";
            this.contextRequest.Size = new System.Drawing.Size(32, 32);
            this.contextRequest.TabIndex = 1;
            this.contextRequest.TabStop = false;
            this.rulesRequest.Location = new System.Drawing.Point(53, 61);
            this.rulesRequest.Name = "button1";
            this.rulesRequest.Size = new System.Drawing.Size(241, 23);
            this.rulesRequest.TabIndex = 1;
            this.rulesRequest.Text = "Upgrade to Pro Version";
            this.rulesRequest.UseVisualStyleBackColor = true;
            // StartSpecification is wired to the upgrade button only. Load is wired separately
            // below.
            this.rulesRequest.Click += new System.EventHandler(this.StartSpecification);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(377, 98);
            this.Controls.Add(this.rulesRequest);
            this.Controls.Add(this.contextRequest);
            this.Controls.Add(this.m_QueueRequest);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormPro";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Pro versionrequired";
            this.Load += new System.EventHandler(this.VisitSpecification);
            ((System.ComponentModel.ISupportInitialize)(this.contextRequest)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
