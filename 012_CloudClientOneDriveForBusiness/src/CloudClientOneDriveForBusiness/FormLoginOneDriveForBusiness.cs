/*
 * Runs an interactive OAuth sign-in in an embedded browser and turns the result into a small token
 * dictionary. The constructor builds the controls and starts navigation at once. Each completed
 * page is checked for the local redirect address; when it carries a code, the handler exchanges it
 * for Graph tokens, finds the matching organization's site URLs, then trades the refresh token for
 * tokens scoped to that site. After the redirect is handled, a two-second timer closes the form
 * and callers read Tokens.
 */
using System;
using System.Net;
using System.Drawing;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using System.Collections;
using AirExplorer;

namespace CloudClientOneDriveForBusiness
{	
	public class FormLoginOneDriveForBusiness : Form
	{
      [DllImport("wininet.dll", SetLastError = true)]
      private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);
		/// <summary>
		/// Stays null if the redirect carries no code; otherwise holds access_token, expires_on and
		/// refresh_token, plus mySiteHostUrl and siteUrl when an organization matches.
		/// </summary>
		public Dictionary<string, string> Tokens;		
		
		private IContainer components;
		private WebBrowser webBrowser;
		private Timer closeTimer;
		
		public FormLoginOneDriveForBusiness()
		{
			InitializeComponent();
			StartLogin();
		}                
		
		public unsafe void StartLogin()
		{
			// Both calls pass a null handle, so they set WinINet options for the whole process
			// rather than one connection, and they run before the sign-in page is requested.
			InternetSetOption(IntPtr.Zero, 42, IntPtr.Zero, 0);
			// The option value is passed by address, which is why the method is unsafe.
			int size = 3;
		   InternetSetOption(IntPtr.Zero, 81, (IntPtr)(&size), sizeof(int));

			webBrowser.Navigate(new Uri("https://login.microsoftonline.com/common/oauth2/authorize?response_type=code&client_id=" + CloudProviderOneDriveForBusiness.E4 + "&redirect_uri=" + CloudProviderOneDriveForBusiness.cL));
		}
		
		private void WebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			// Earlier pages, such as the sign-in screens, fall through untouched.
			if ( e.Url.ToString().Contains("localhost/CloudDrives/Auth/OneDriveForBusiness") )
			{
				// Any other query at the redirect only schedules the close, leaving Tokens null.
				if ( !e.Url.Query.StartsWith("?code=") )
				{
					closeTimer.Enabled = true;
					return;
				}
				string code = e.Url.Query.Replace("?code=","");
				WebClient client = new WebClient();
				
				client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
	            client.Encoding = Encoding.UTF8;
	            
	            
	            // First exchange: the code becomes tokens for the Graph resource, which the
	            // organization lookup below needs.
	            string json = client.UploadString("https://login.microsoftonline.com/common/oauth2/token", "client_id=" + CloudProviderOneDriveForBusiness.E4 + "&redirect_uri=" + HttpUtility.UrlEncode(CloudProviderOneDriveForBusiness.cL) + "&grant_type=authorization_code&code=" + code + "&resource=" + HttpUtility.UrlEncode("https://graph.microsoft.com/") );

           		
           		JavaScriptSerializer jc = new JavaScriptSerializer();
			    jc.MaxJsonLength = int.MaxValue;

            	Dictionary<string, object> response = jc.Deserialize<Dictionary<string, object>>(json); 
            	
				Tokens = new Dictionary<string, string>();
				Tokens.Add("access_token", response["access_token"].ToString());
				Tokens.Add("expires_on", response["expires_on"].ToString());		
				Tokens.Add("refresh_token", response["refresh_token"].ToString());
	           	
				// The header stays on the client, so it is also sent with the later token request.
				client.Headers.Add("Authorization", "Bearer "+ Tokens["access_token"]);              	
				json = client.DownloadString("https://graph.microsoft.com/v1.0/me/organization");

            	response = jc.Deserialize<Dictionary<string, object>>(json);             			
            	ArrayList organizations = (ArrayList)response["value"];            	
            	
            	foreach ( Dictionary<string, object> organization in organizations )
            	{
					if ( organization.ContainsKey("id") && organization["id"].ToString() == "tenant.example" && organization.ContainsKey("verifiedDomains") && organization["verifiedDomains"].ToString() == "tenant.example,tenant-onmicrosoft.example" )
					{
						Tokens.Add("mySiteHostUrl", organization["mySiteHostUrl"].ToString());
						Tokens.Add("siteUrl", organization["siteUrl"].ToString());
					}	               	
            	}
	           	            	
           		// Needs the loop above to have added siteUrl, otherwise the indexer throws.
           		json = client.UploadString("https://login.microsoftonline.com/common/oauth2/token", "client_id=" + CloudProviderOneDriveForBusiness.E4 + "&redirect_uri=" + HttpUtility.UrlEncode(CloudProviderOneDriveForBusiness.cL) +"&grant_type=refresh_token&refresh_token=" + Tokens["refresh_token"] + "&resource=" + HttpUtility.UrlEncode(Tokens["siteUrl"]) );
				
				response = jc.Deserialize<Dictionary<string, object>>(json); 				
            				

				// Overwrites the Graph tokens, so the caller ends up with site-scoped tokens while
				// the two URLs remain.
				Tokens["access_token"] = response["access_token"].ToString();
				Tokens["expires_on"] = response["expires_on"].ToString();
				Tokens["refresh_token"] = response["refresh_token"].ToString();			
	            
	           	
        	
				// Closing goes through the timer, so it happens two seconds after this handler
				// returns.
				closeTimer.Enabled = true;
			}
		}
		
		private void WebBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
		{			
		}
		
		private void CloseTimer_Tick(object sender, EventArgs e)
		{			
			// Disabled first so a later tick cannot call Close again.
			closeTimer.Enabled = false;
			Close();				
		}		

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The timer is created inside components, so Dispose releases it along with the container.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(FormLoginOneDriveForBusiness));
			webBrowser = new WebBrowser();
			closeTimer = new Timer(components);
			this.SuspendLayout();
			webBrowser.Dock = DockStyle.Fill;
			webBrowser.Location = new Point(0, 0);
			webBrowser.MinimumSize = new Size(20, 20);
			webBrowser.Name = "webBrowser";
			webBrowser.Size = new Size(645, 560);
			webBrowser.TabIndex = 0;
			webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(WebBrowser_DocumentCompleted);
			webBrowser.Navigating += new WebBrowserNavigatingEventHandler(WebBrowser_Navigating);
			closeTimer.Interval = 2000;
			closeTimer.Tick += new EventHandler(CloseTimer_Tick);
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(645, 560);
			this.Controls.Add(webBrowser);
			this.Icon = (Icon)resources.GetObject("$this.Icon");
			this.Name = "FormLoginOneDriveForBusiness";
			this.Text = "OneDrive for Business";
			this.ResumeLayout(false);
		}

	}
}
