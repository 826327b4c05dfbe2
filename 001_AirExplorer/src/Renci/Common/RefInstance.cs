/*
 * Shows one web page in a WebView2 window and keeps the view on that page. Any navigation to a
 * different address is cancelled, and http or https targets are handed to Process.Start instead.
 * The view is set up asynchronously once the form is shown, using a browser profile folder under
 * the temp path. The form refuses to close until that setup has finished, whether it succeeded or
 * failed.
 */
#region

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using AirExplorer.Listeners;
using Microsoft.Web.WebView2.Core;

#endregion

namespace Renci.Common
{
    public class RefInstance : Form
    {
        private readonly Uri startUri;
        private bool initializationDone = false;
        /// <summary>
        /// Passed to CoreWebView2Environment.CreateAsync as the user data folder of the embedded
        /// browser.
        /// </summary>
        private readonly string userDataFolder = Path.Combine(Path.GetTempPath(), $"{FacadeIdentifier.CreateStub()}temp");
        public RefInstance(Uri last)
        {
            InitializeComponent();
            Shown += HandleShown;
            FormClosing += HandleFormClosing;
            // Set after InitializeComponent, so this size and the sizable border below replace the
            // designer values.
            ClientSize = new Size(800, 452);
            Text = FacadeIdentifier.CalcStub();
            ShowInTaskbar = true;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            startUri = last;
        }

        private void HandleFormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is cancelled while the asynchronous setup is still awaiting.
            if (!initializationDone)
            {
                e.Cancel = true;
            }
        }

        private void HandleShown(object sender, EventArgs e)
        {
            InitializeWebView();

        }
        /// <summary>
        /// Runs as async void from Shown. Errors are swallowed, and the finally block lets the form
        /// close even when setup fails.
        /// </summary>
        private async void InitializeWebView()
        {
            try
            {
                var coreWebView2Environment = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
                await webView.EnsureCoreWebView2Async(coreWebView2Environment);

                webView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                webView.CoreWebView2.Settings.IsStatusBarEnabled = false;
                // The handler is attached before Source is set, so the first navigation also
                // passes through it.
                webView.NavigationStarting += HandleNavigationStarting;
                webView.Source = startUri;
            }
            catch
            {
            }
            finally
            {
                initializationDone = true;
            }
        }

        private void HandleNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Only an exact match with the start address proceeds. A link or redirect to any other
            // URI is cancelled, and schemes other than http and https are dropped silently.
            if (e.Uri.ToString() != startUri.AbsoluteUri)
            {
                e.Cancel = true;
                Uri target;
                if (Uri.TryCreate(e.Uri, UriKind.Absolute, out target)
                    && (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps))
                {
                    try
                    {
                        Process.Start(target.AbsoluteUri);
                    }
                    catch
                    {
                    }
                }
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private IContainer components = null;
        private Microsoft.Web.WebView2.WinForms.WebView2 webView;

        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(RefInstance));
            webView = new Microsoft.Web.WebView2.WinForms.WebView2();
            ((System.ComponentModel.ISupportInitialize)(this.webView)).BeginInit();
            this.SuspendLayout();
            // 
            // webView21
            // 
            this.webView.AllowExternalDrop = true;
            this.webView.CreationProperties = null;
            this.webView.DefaultBackgroundColor = System.Drawing.Color.White;
            this.webView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webView.Location = new System.Drawing.Point(0, 0);
            this.webView.Margin = new System.Windows.Forms.Padding(2);
            this.webView.Name = "webView21";
            this.webView.Size = new System.Drawing.Size(544, 311);
            this.webView.TabIndex = 1;
            this.webView.ZoomFactor = 1D;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(544, 311);
            this.Controls.Add(this.webView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormInfoWebview2";
            this.Text = "FormInfoWebview2";

            ((System.ComponentModel.ISupportInitialize)(this.webView)).EndInit();

            ResumeLayout(false);
        }
    }
}
