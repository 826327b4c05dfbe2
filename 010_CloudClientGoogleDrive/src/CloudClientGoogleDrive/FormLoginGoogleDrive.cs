using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace CloudClientGoogleDrive {
    public class FormLoginGoogleDrive : Form {
        public Dictionary<string, string> Tokens;
        private IContainer components;
        private WebBrowser webBrowser;

        [DllImport("wininet.dll", EntryPoint = "InternetSetOption", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int option, IntPtr buffer, int bufferLength);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FormLoginGoogleDrive()
        {
            InitializeComponent();
            // The login page starts loading when the form is built, so showing the form is enough
            // to begin sign-in.
            StartLogin();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public unsafe void StartLogin()
        {
            InternetSetOption(IntPtr.Zero, 42, IntPtr.Zero, 0);
            int option = 3;
            int* optionPointer = &option;
            // The option value is passed by pointer with its 4-byte size, so the int must stay on
            // this stack frame until the call returns.
            InternetSetOption(IntPtr.Zero, 81, new IntPtr((void*)optionPointer), 4);
            // Browser options are set before navigating so they apply to the login request.
            webBrowser.Navigate(new Uri(AppFeatures.LookupHelper.MMJ(6030) + CloudProviderGoogleDrive.ClientId + AppFeatures.LookupHelper.MMJ(6138) + CloudProviderGoogleDrive.EncodedScope + AppFeatures.LookupHelper.MMJ(6156)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            string title = webBrowser.Document.Title;
            // The provider's completion page puts the authorization code in the document title, so
            // the title is checked after each page load.
            if(title.Contains(AppFeatures.LookupHelper.MMJ(6276))) {
                string code = title.Replace(AppFeatures.LookupHelper.MMJ(6276), AppFeatures.LookupHelper.MMJ(2853));
                WebClient client = new WebClient();
                try {
                    client.Headers[HttpRequestHeader.ContentType] = AppFeatures.LookupHelper.MMJ(3464);
                    client.Encoding = Encoding.UTF8;
                    string response = client.UploadString(AppFeatures.LookupHelper.MMJ(3534), AppFeatures.LookupHelper.MMJ(6306) + code + AppFeatures.LookupHelper.MMJ(6320) + CloudProviderGoogleDrive.ClientId + AppFeatures.LookupHelper.MMJ(3646) + CloudProviderGoogleDrive.ClientSecret + AppFeatures.LookupHelper.MMJ(6346));
                    Tokens = new Dictionary<string, string>();
                    // The limit is raised so a long token response is not rejected by the
                    // serializer's default size check.
                    var serializer = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                    Dictionary<string, object> values = serializer.Deserialize<Dictionary<string, object>>(response);
                    foreach(string key in values.Keys) {
                        Tokens.Add(key, values[key].ToString());
                    }
                } catch {
                }
                this.Close();
                return;
            }
            // This title closes the window without tokens, leaving Tokens null.
            if(title.Contains(AppFeatures.LookupHelper.MMJ(6488))) {
                this.Close();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            if(disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormLoginGoogleDrive));
            webBrowser = new WebBrowser();
            this.SuspendLayout();
            webBrowser.Dock = DockStyle.Fill;
            webBrowser.Location = new System.Drawing.Point(0, 0);
            webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            webBrowser.Name = AppFeatures.LookupHelper.MMJ(6502);
            webBrowser.Size = new System.Drawing.Size(416, 634);
            webBrowser.TabIndex = 1;
            webBrowser.DocumentCompleted += webBrowser_DocumentCompleted;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(416, 634);
            this.Controls.Add(webBrowser);
            this.Icon = (System.Drawing.Icon)resources.GetObject(AppFeatures.LookupHelper.MMJ(6528));
            this.Name = AppFeatures.LookupHelper.MMJ(6552);
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = AppFeatures.LookupHelper.MMJ(6596);
            this.ResumeLayout(false);
        }
    }
}
