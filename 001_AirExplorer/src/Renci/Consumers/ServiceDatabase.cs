/*
 * Shows a modal prompt for a single password. ReflectMerchant opens it with an optional preset and
 * returns the typed text when the result is OK, or null otherwise. Both constructors build the
 * controls with VerifyMerchant, then apply localised texts with CalcMerchant. The Load event runs
 * FindMerchant, which passes the form to DicUtilsInstance.
 */
using System;
using System.Windows.Forms;
using AirExplorer.Filter;
using Renci.Instances;

namespace Renci.Consumers
{
    // UI form to ask for a password
    // The actual password can be obtained via Password property after the form has been closed with DialogResult.OK
    internal class ServiceDatabase : Form
    {
        // Required designer variable.
        private System.ComponentModel.IContainer m_PropertyDatabase = null;

        /// <summary>
        /// Returns the text as typed, possibly empty, because OK closes the dialog without checking
        /// the box.
        /// </summary>
        public string Password {
            get {
                return _MappingDatabase.Text;
            }
        }

        /// <summary>
        /// With no argument the password box starts empty.
        /// </summary>
        public ServiceDatabase() {
            VerifyMerchant();
            CalcMerchant();
        }

        public ServiceDatabase(string config) {
            // VerifyMerchant must run first, because CalcMerchant and the preset assignment write
            // to the controls it creates; a null preset becomes empty.
            VerifyMerchant();
            CalcMerchant();
            if (config == null) {
                config = "";
            }
            _MappingDatabase.Text = config;
        }

        /// <summary>
        /// Overwrites the designer's English defaults for the title, the prompt and both buttons
        /// with translations looked up by key.
        /// </summary>
        private void CalcMerchant() {
            this.Text = RuleListenerFilter.MoveTest().InterruptTest("ENTERPASSWORD");
            m_QueueDatabase.Text = RuleListenerFilter.MoveTest().InterruptTest("PLEASEPASSWORD");
            contextDatabase.Text = RuleListenerFilter.MoveTest().InterruptTest("OK");
            _RulesDatabase.Text = RuleListenerFilter.MoveTest().InterruptTest("CANCEL");
        }

        internal static string ReflectMerchant(string setup = "") {
            // Password is read inside the using block, before the form is disposed.
            using (ServiceDatabase pass = new ServiceDatabase(setup)) {
                // Cancel, Escape or closing the window all return null. OK with an empty box
                // returns "", so callers must check for null to tell a cancel from an empty
                // password.
                if (pass.ShowDialog() == DialogResult.OK) {
                    return pass.Password;
                }
            }

            return null;
        }

        private void CreateMerchant() {
            // Called from the Load handler, so this runs each time the dialog is shown, with the
            // form itself and true as arguments.
            DicUtilsInstance.SearchIndexer().CalcIndexer().OrderException(this, true);
        }

        private void FindMerchant(object setup, System.EventArgs reg) {
            CreateMerchant();
        }        

        // Clean up any resources being used.
        protected override void Dispose(bool isspec) {
            // Only the designer container is disposed here; the controls are released by
            // base.Dispose.
            if (isspec && m_PropertyDatabase != null) {
                m_PropertyDatabase.Dispose();
            }
            base.Dispose(isspec);
        }

        // Windows designer generated code
        // DO NOT MODIFY THE METHOD BELOW !!!

        #region Windows Form Designer generated code
        // Initialize component
        private void VerifyMerchant() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServiceDatabase));
            this.m_QueueDatabase = new System.Windows.Forms.Label();
            this.contextDatabase = new System.Windows.Forms.Button();
            this._RulesDatabase = new System.Windows.Forms.Button();
            this._MappingDatabase = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // labelInfo1
            // 
            this.m_QueueDatabase.AutoSize = true;
            this.m_QueueDatabase.Location = new System.Drawing.Point(12, 9);
            this.m_QueueDatabase.Name = "labelInfo1";
            this.m_QueueDatabase.Size = new System.Drawing.Size(229, 13);
            this.m_QueueDatabase.TabIndex = 0;
            this.m_QueueDatabase.Text = "Please write the password to unencrypt the file:";
            // 
            // buttonOK
            // 
            this.contextDatabase.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            // The OK button sets DialogResult itself, so a click or Enter (through AcceptButton)
            // closes the dialog with no check of the text.
            this.contextDatabase.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.contextDatabase.Location = new System.Drawing.Point(198, 44);
            this.contextDatabase.Name = "buttonOK";
            this.contextDatabase.Size = new System.Drawing.Size(75, 23);
            this.contextDatabase.TabIndex = 2;
            this.contextDatabase.Text = "OK";
            this.contextDatabase.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this._RulesDatabase.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            // Together with CancelButton below, this lets the Escape key close the dialog with
            // Cancel.
            this._RulesDatabase.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._RulesDatabase.Location = new System.Drawing.Point(289, 44);
            this._RulesDatabase.Name = "buttonCancel";
            this._RulesDatabase.Size = new System.Drawing.Size(75, 23);
            this._RulesDatabase.TabIndex = 3;
            this._RulesDatabase.Text = "Cancel";
            this._RulesDatabase.UseVisualStyleBackColor = true;
            // 
            // textBoxPass
            // 
            this._MappingDatabase.Location = new System.Drawing.Point(15, 46);
            this._MappingDatabase.Name = "textBoxPass";
            this._MappingDatabase.Size = new System.Drawing.Size(171, 20);
            this._MappingDatabase.TabIndex = 1;
            // Masks the typed characters with the system password character.
            this._MappingDatabase.UseSystemPasswordChar = true;
            // 
            // FormGetPassword
            // 
            this.AcceptButton = this.contextDatabase;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._RulesDatabase;
            this.ClientSize = new System.Drawing.Size(376, 79);
            this.Controls.Add(this.contextDatabase);
            this.Controls.Add(this._RulesDatabase);
            this.Controls.Add(this._MappingDatabase);
            this.Controls.Add(this.m_QueueDatabase);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            // The window icon is loaded from this form's resource file under the key "$this.Icon".
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormGetPassword";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Enter password";
            // Wires the Load event to FindMerchant, so the DicUtilsInstance call happens on every
            // show.
            this.Load += new System.EventHandler(this.FindMerchant);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label m_QueueDatabase;
        private System.Windows.Forms.Button contextDatabase;
        private System.Windows.Forms.Button _RulesDatabase;
        /// <summary>
        /// This is the box that Password reads and the preset fills.
        /// </summary>
        private System.Windows.Forms.TextBox _MappingDatabase;
    }
}
