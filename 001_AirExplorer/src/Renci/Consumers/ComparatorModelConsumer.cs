/*
 * A fixed dialog holding three Google Drive options: showing other people's drives shared with the
 * user, moving deleted files to the trash, and allowing downloads of files flagged as abusive. The
 * constructor builds the controls, replaces their texts with strings looked up by key, and seeds
 * three private flags and the matching checkboxes from its arguments. Only the OK button copies
 * the checkbox states back into the flags. A caller therefore reads the public getters after the
 * dialog closes, and sees the constructor values if it was cancelled. The Load handler hands the
 * form to an external helper.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Renci.Instances;
using AirExplorer.Listeners;

namespace Renci.Consumers
{
    public class ComparatorModelConsumer : System.Windows.Forms.Form
    {
        /// <summary>
        /// Shared-drives option; read through CountService and written only through RevertService.
        /// </summary>
        private bool _RuleRule;
        /// <summary>
        /// Public getter a caller uses after the dialog to read the shared-drives choice.
        /// </summary>
        [SpecialName]
        public bool CountService()
        {
            return this._RuleRule;
        }

        [SpecialName]
        private void RevertService(bool isinit)
        {
            this._RuleRule = isinit;
        }
        /// <summary>
        /// Move-to-trash option, read through ConcatProperty.
        /// </summary>
        private bool m_InterceptorRule;
        [SpecialName]
        public bool ConcatProperty()
        {
            return this.m_InterceptorRule;
        }

        [SpecialName]
        private void PushProperty(bool isparam)
        {
            this.m_InterceptorRule = isparam;
        }
        /// <summary>
        /// Abuse-download option, read through LoginProperty.
        /// </summary>
        private bool _ParameterRule;
        [SpecialName]
        public bool LoginProperty()
        {
            return this._ParameterRule;
        }

        [SpecialName]
        private void QueryProperty(bool isparam)
        {
            this._ParameterRule = isparam;
        }

        private System.ComponentModel.IContainer _RegistryRule;
        private System.Windows.Forms.Button watcherRule;
        private System.Windows.Forms.Button m_InstanceRule;
        private System.Windows.Forms.CheckBox databaseRule;
        private System.Windows.Forms.CheckBox m_SingletonRule;
        private System.Windows.Forms.CheckBox m_TokenizerRule;
        /// <summary>
        /// forcev, isreg and accepttemplate feed the shared-drives, trash and abuse options, in
        /// that order.
        /// </summary>
        public ComparatorModelConsumer(bool forcev, bool isreg, bool accepttemplate)
        {
            // Must come first: it creates the buttons and checkboxes that the following lines
            // dereference, which would otherwise be null.
            ResolveService();

            Load += new EventHandler(ExcludeService);

            databaseRule.Checked = CountService();
            // Each CheckSetter key replaces the English text that the layout code set, so the
            // labels follow the looked-up strings.
            watcherRule.Text = AirExplorer.Listeners.AuthenticationInterpreterListener.CheckSetter("OK");
            m_InstanceRule.Text = AirExplorer.Listeners.AuthenticationInterpreterListener.CheckSetter("CANCEL");
            databaseRule.Text = AirExplorer.Listeners.AuthenticationInterpreterListener.CheckSetter("SHOWOTHERSDRIVES");
            m_SingletonRule.Text = AirExplorer.Listeners.AuthenticationInterpreterListener.CheckSetter("MOVETOTRASH");
            m_TokenizerRule.Text = AirExplorer.Listeners.AuthenticationInterpreterListener.CheckSetter("ALLOWABUSEDOWNLOAD");

            RevertService(forcev);
            // Applied again after the flag is set, so the box reflects forcev.
            databaseRule.Checked = CountService();
            PushProperty(isreg);
            m_SingletonRule.Checked = isreg;
            // The abuse box and _ParameterRule both start from the constructor argument.
            QueryProperty(accepttemplate);
            m_TokenizerRule.Checked = accepttemplate;

            // Overrides the "Google Drive configuration" title that ResolveService sets.
            this.Text = "Google Drive - " + AirExplorer.Listeners.AuthenticationInterpreterListener.CheckSetter("PARAMETERS");
        }

        private void ExcludeService(object res, EventArgs token)
        {
            RemoveService();
        }

        /// <summary>
        /// Wired only to the OK button's Click; Cancel has no handler, so cancelling keeps the
        /// flags at their constructor values.
        /// </summary>
        private void CollectService(object res, EventArgs connection)
        {
            RevertService(databaseRule.Checked);
            PushProperty(m_SingletonRule.Checked);
            QueryProperty(m_TokenizerRule.Checked);
        }

        /// <summary>
        /// Runs from the Load handler, so the helper receives the form just before it is first
        /// shown rather than during construction.
        /// </summary>
        private void RemoveService()
        {
            DicUtilsInstance.SearchIndexer().CalcIndexer().OrderException(this, true);            
        }


        protected override void Dispose(bool isvalue)
        {
            if (isvalue && (_RegistryRule != null))
            {
                _RegistryRule.Dispose();
            }
            base.Dispose(isvalue);
        }

        private void ResolveService()
        {
            this.watcherRule = new System.Windows.Forms.Button();
            this.m_InstanceRule = new System.Windows.Forms.Button();
            this.databaseRule = new System.Windows.Forms.CheckBox();
            this.m_SingletonRule = new System.Windows.Forms.CheckBox();
            this.m_TokenizerRule = new System.Windows.Forms.CheckBox();
            // Layout stays suspended while positions and sizes are set, then resumes with a single
            // pass at the end.
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.watcherRule.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            // With DialogResult set, clicking closes a modally shown dialog with OK after the
            // Click handler has copied the options.
            this.watcherRule.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.watcherRule.Location = new System.Drawing.Point(198, 97);
            this.watcherRule.Name = "buttonOK";
            this.watcherRule.Size = new System.Drawing.Size(75, 23);
            this.watcherRule.TabIndex = 2;
            this.watcherRule.Text = "OK";
            this.watcherRule.UseVisualStyleBackColor = true;
            this.watcherRule.Click += new System.EventHandler(this.CollectService);
            // 
            // buttonCancel
            // 
            this.m_InstanceRule.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_InstanceRule.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_InstanceRule.Location = new System.Drawing.Point(279, 97);
            this.m_InstanceRule.Name = "buttonCancel";
            this.m_InstanceRule.Size = new System.Drawing.Size(75, 23);
            this.m_InstanceRule.TabIndex = 3;
            this.m_InstanceRule.Text = "Cancel";
            this.m_InstanceRule.UseVisualStyleBackColor = true;
            // 
            // checkBoxHideShared
            // 
            this.databaseRule.AutoSize = true;
            this.databaseRule.Location = new System.Drawing.Point(12, 12);
            this.databaseRule.Name = "checkBox1";
            this.databaseRule.Size = new System.Drawing.Size(225, 17);
            this.databaseRule.TabIndex = 0;
            this.databaseRule.Text = "Show others people drives shared with me";
            this.databaseRule.UseVisualStyleBackColor = true;
            // 
            // checkBoxMoveThrash
            // 
            this.m_SingletonRule.AutoSize = true;
            this.m_SingletonRule.Location = new System.Drawing.Point(12, 41);
            this.m_SingletonRule.Name = "checkBoxMoveThrash";
            this.m_SingletonRule.Size = new System.Drawing.Size(256, 17);
            this.m_SingletonRule.TabIndex = 1;
            this.m_SingletonRule.Text = "Move the files to the trash when they are deleted";
            this.m_SingletonRule.UseVisualStyleBackColor = true;
            // 
            // checkBoxAllowAbuse
            // 
            this.m_TokenizerRule.AutoSize = true;
            this.m_TokenizerRule.Location = new System.Drawing.Point(12, 69);
            this.m_TokenizerRule.Name = "checkBoxAllowAbuse";
            this.m_TokenizerRule.Size = new System.Drawing.Size(263, 17);
            // The tab order is shared-drives 0, trash 1, OK 2, Cancel 3, then this checkbox 4,
            // even though it sits above the buttons.
            this.m_TokenizerRule.TabIndex = 4;
            this.m_TokenizerRule.Text = "Allow downloading abusive, spam, or malware files";
            this.m_TokenizerRule.UseVisualStyleBackColor = true;
            // 
            // FormConfigGoogleDrive
            // 
            this.AcceptButton = this.watcherRule;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_InstanceRule;
            this.ClientSize = new System.Drawing.Size(366, 132);
            this.Controls.Add(this.m_TokenizerRule);
            this.Controls.Add(this.m_SingletonRule);
            this.Controls.Add(this.databaseRule);
            this.Controls.Add(this.watcherRule);
            this.Controls.Add(this.m_InstanceRule);
            // A fixed border with no maximize or minimize box keeps the 366 by 132 client area
            // unchanged.
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormConfigGoogleDrive";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Google Drive configuration";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
