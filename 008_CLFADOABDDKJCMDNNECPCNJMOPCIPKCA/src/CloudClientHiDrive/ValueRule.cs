using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using CloudClientHiDrive;

namespace Renci.Consumers
{
    /// <summary>
    /// Sign-in window that loads the service's authorization page and exchanges the returned code
    /// for tokens in m_WrapperRule.
    /// </summary>
    public class ValueRule : System.Windows.Forms.Form
    {
        public Dictionary<string,string> m_WrapperRule;
        private string definitionRule;

        private System.ComponentModel.IContainer roleRule;
        private System.Windows.Forms.WebBrowser _RecordRule;
        private System.Windows.Forms.Timer m_BridgeRule;
        public ValueRule()
        {
            // The controls must exist before CancelService navigates the browser.
            CheckService();

            CancelService();
        }

        public void CancelService()
        {
            byte[] stateBytes = new byte[4];
            using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                rng.GetBytes(stateBytes);
            }
            // Clearing the top bit keeps the state value in 0..2147483647, so it prints as a
            // non-negative number.
            definitionRule = (BitConverter.ToUInt32(stateBytes, 0) & int.MaxValue).ToString();

            _RecordRule.Navigate(new Uri("https://www.hidrive.strato.com/oauth2/authorize?scope=admin,rw&client_id=" + CloudProviderHiDrive.ClientId + "&state=" + definitionRule + "&response_type=code&redirect_uri=" + HttpUtility.UrlEncode(CloudProviderHiDrive.RedirectUri)));
        }

        private void RunService(object v, WebBrowserDocumentCompletedEventArgs caller)
        {
            // The redirect carries the authorization code after "#code/", so pages without it are
            // ignored.
            if (caller.Url.ToString().Contains("#code/"))
            {
                string code = "";
                try
                {
                    code = Regex.Match(caller.Url.ToString(), "#code/(\\w+)").Result("${1}");
                }
                catch
                {
                    // If the marker is present but the code can't be extracted, the window stays
                    // open and nothing is stored.
                    return;
                }

                using (WebClient wc = new WebClient())
                {
                    wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    wc.Encoding = System.Text.Encoding.UTF8;
                    string result = wc.UploadString("https://www.hidrive.strato.com/oauth2/token", "client_id=" + CloudProviderHiDrive.ClientId + "&client_secret=" + CloudProviderHiDrive.ClientSecret + "&code=" + code + "&grant_type=authorization_code");
                    var dic = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(result);

                    m_WrapperRule = new Dictionary<string, string>();
                    // The token reply must hold all three keys, or the indexer throws.
                    m_WrapperRule.Add("access_token", dic["access_token"].ToString());
                    m_WrapperRule.Add("expires_in", dic["expires_in"].ToString());
                    m_WrapperRule.Add("refresh_token", dic["refresh_token"].ToString());

                    // The window closes through the timer two seconds later, not straight from
                    // inside the browser's event handler.
                    m_BridgeRule.Enabled = true;
                }
            }
        }

        private void WriteService(object reference, EventArgs map)
        {
            // The timer is stopped before closing, so its Tick handler runs only once.
            m_BridgeRule.Enabled = false;

            this.Close();
        }

        protected override void Dispose(bool isv)
        {
            if (isv && (roleRule != null))
            {
                roleRule.Dispose();
            }
            base.Dispose(isv);
        }

        private void CheckService()
        {
            this.roleRule = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ValueRule));
            this._RecordRule = new System.Windows.Forms.WebBrowser();
            this.m_BridgeRule = new System.Windows.Forms.Timer(this.roleRule);
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this._RecordRule.Dock = System.Windows.Forms.DockStyle.Fill;
            this._RecordRule.Location = new System.Drawing.Point(0, 0);
            this._RecordRule.MinimumSize = new System.Drawing.Size(20, 20);
            this._RecordRule.Name = "webBrowser1";
            // Script errors on the sign-in pages would otherwise show dialogs over the window.
            this._RecordRule.ScriptErrorsSuppressed = true;
            this._RecordRule.Size = new System.Drawing.Size(483, 597);
            this._RecordRule.TabIndex = 1;
            this._RecordRule.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.RunService);
            // 
            // timer1
            // 
            this.m_BridgeRule.Interval = 2000;
            this.m_BridgeRule.Tick += new System.EventHandler(this.WriteService);
            // 
            // FormLoginHiDrive
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(483, 597);
            this.Controls.Add(this._RecordRule);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormLoginHiDrive";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "HiDrive Login";
            this.ResumeLayout(false);
        }                                  
    }
}
