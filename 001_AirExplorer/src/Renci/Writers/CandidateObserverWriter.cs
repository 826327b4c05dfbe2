/*
 * Shows a borderless Windows Forms window whose whole client area is a WPF
 * ComparatorValueAnnotation control hosted in an ElementHost. The constructor builds the layout,
 * stores the form in the control's Tag, and then calls QueryServer followed by RestartServer on
 * the control. The public methods forward to the control or, in the case of ResolveAttr, to its
 * data context.
 */
namespace Renci.Writers
{
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Forms.Integration;
    using AirExplorer.Annotations;
    using AirExplorer.Lists;
    public class CandidateObserverWriter : Form
    {
        private System.ComponentModel.IContainer m_DatabaseInstance;
       
        private ElementHost singletonInstance;

        private ComparatorValueAnnotation tokenizerInstance;

        /// <summary>
        /// RateException must run first because it creates tokenizerInstance, which the following
        /// lines use.
        /// </summary>
        public CandidateObserverWriter()
        {
            RateException();

            tokenizerInstance.Tag = this;
            RemoveAttr();
            CountAttr();
        }

        private void RemoveAttr()
        {
            tokenizerInstance.QueryServer();
        }
        /// <summary>
        /// Requires the control's DataContext to be a PoolTokenList; otherwise the as-cast yields
        /// null.
        /// </summary>
        public void ResolveAttr()
        {
            (tokenizerInstance.DataContext as PoolTokenList).FindResolver(null);
        }
        public void CountAttr()
        {
            tokenizerInstance.RestartServer();
        }
        public void RevertAttr()
        {
            tokenizerInstance.LogoutServer();
        }
       
        protected override void Dispose(bool calci)
        {
            if (calci && (m_DatabaseInstance != null))
            {
                m_DatabaseInstance.Dispose();
            }
            base.Dispose(calci);
        }

        /// <summary>
        /// Property changes are batched between SuspendLayout and ResumeLayout. The host is docked
        /// to fill an 800x450 client area, which scales with the font from an 8x16 base.
        /// </summary>
        private void RateException()
        {
            singletonInstance = new ElementHost();
            tokenizerInstance = new ComparatorValueAnnotation();
            this.SuspendLayout();          
            singletonInstance.Dock = System.Windows.Forms.DockStyle.Fill;
            singletonInstance.Location = new System.Drawing.Point(0, 0);
            singletonInstance.Name = "elementHost1";
            singletonInstance.Size = new System.Drawing.Size(800, 450);
            singletonInstance.TabIndex = 0;
            singletonInstance.Text = "elementHost1";
            singletonInstance.Child = tokenizerInstance;         
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(singletonInstance);

            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FormAccountsManager";
            this.Text = "FormAccountsManager";
            this.ResumeLayout(false);
        }
    }
}
