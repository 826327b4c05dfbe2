using System.Windows.Forms;

namespace Renci.Instances
{

    public class FormProgress : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ProgressBar m_ContextSystem;
        private System.Windows.Forms.Label rulesSystem;

        public FormProgress(string first)
        {
            this.FindState();
            this.rulesSystem.Text = first;
        }

        public void CalcState(int previous_config)
        {
            if (this.InvokeRequired)
            {

                this.Invoke((System.Action)(() =>
                {
                    this.CalcState(previous_config);
                })
                );
            }
            else
            {
                if (previous_config < 0)
                {
                    this.m_ContextSystem.Style = ProgressBarStyle.Marquee;
                }
                else
                {
                    this.m_ContextSystem.Value = previous_config;
                }
            }
        }

        private void ReflectState()
        {
        }

        private void CreateState(object init, System.EventArgs map)
        {
            ReflectState();
        }

        protected override void Dispose(bool includeitem)
        {
            if (includeitem && components != null)
            {
                components.Dispose();
            }
            base.Dispose(includeitem);

        }

        private void FindState()
        {
            m_ContextSystem = new System.Windows.Forms.ProgressBar();
            rulesSystem = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // progressBar1
            // 
            m_ContextSystem.Location = new System.Drawing.Point(13, 30);
            m_ContextSystem.Name = "progressBar1";
            m_ContextSystem.Size = new System.Drawing.Size(276, 23);
            m_ContextSystem.TabIndex = 0;
            // 
            // labelTitle
            // 
            rulesSystem.AutoSize = true;
            rulesSystem.Location = new System.Drawing.Point(13, 11);
            rulesSystem.Name = "labelTitle";
            rulesSystem.Size = new System.Drawing.Size(35, 13);
            rulesSystem.TabIndex = 1;
            rulesSystem.Text = "label1";
            // 
            // FormProgress
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(313, 65);
            Controls.Add(rulesSystem);
            Controls.Add(m_ContextSystem);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormProgress";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Progress";
            Load += new System.EventHandler(CreateState);
            ResumeLayout(false);
            PerformLayout();

        }
    }
}
