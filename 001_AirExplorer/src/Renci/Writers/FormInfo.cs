namespace jvTgeOIspFOJ3YdwsGB
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows.Forms;
    public class FormInfo : Form
    {
        private Uri _IdentifierInstance;
        private IContainer _ObjectInstance;
        private WebBrowser _ParamsInstance;

        public FormInfo(Uri spec)
        {
            PrepareException();
            this.ShowInTaskbar = true;
            this.Text = AppInfo.GetProductName();
            _IdentifierInstance = spec;                   
            _ParamsInstance.Url = _IdentifierInstance;
            _ParamsInstance.Navigating += ConcatException;
        }

        private void ConcatException(object setup, WebBrowserNavigatingEventArgs visitor)
        {
            if (visitor.Url.ToString() == _IdentifierInstance.ToString())
            {
                return;
            }

            visitor.Cancel = true;

            try
            {
                string scheme = visitor.Url.Scheme;
                if (scheme != Uri.UriSchemeHttp && scheme != Uri.UriSchemeHttps && scheme != Uri.UriSchemeMailto)
                {
                    return;
                }
                Process.Start(visitor.Url.ToString());
            }
            catch
            {
            }
        }

        private void PushException(object info, System.ComponentModel.CancelEventArgs col)
        {

        }

        protected override void Dispose(bool noasset)
        {
            if (noasset && (_ObjectInstance != null))
            {
                _ObjectInstance.Dispose();
            }
            base.Dispose(noasset);
        }

        private void PrepareException()
        {
            _ParamsInstance = new WebBrowser();
            this.SuspendLayout();
            _ParamsInstance.Dock = System.Windows.Forms.DockStyle.Fill;
            _ParamsInstance.IsWebBrowserContextMenuEnabled = false;
            _ParamsInstance.Location = new System.Drawing.Point(0, 0);
            _ParamsInstance.MinimumSize = new System.Drawing.Size(20, 20);
            _ParamsInstance.Name = "webBrowser1";
            _ParamsInstance.ScriptErrorsSuppressed = true;
            _ParamsInstance.Size = new System.Drawing.Size(544, 311);
            _ParamsInstance.TabIndex = 0;
            _ParamsInstance.WebBrowserShortcutsEnabled = false;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(544, 311);
            this.Controls.Add(this._ParamsInstance);
            this.Name = "FormInfo";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "FormInfo";
            this.ResumeLayout(false);
        }
    }
}
