/*
 * Dialog helpers for cloud logins and prompts, each run through
 * CloudClient.Export.Utils.RunOnUIThread: username/password and SFTP forms, message and input
 * boxes, and an embedded OAuth or cookie browser. The external-browser login instead starts a
 * local ExternalBrowserWatcher, opens the system browser and keeps a wait dialog open until the
 * callback accepts a requested URL. In test mode, message and input prompts go to console output
 * instead of a window.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Net;
using System.Collections.Generic;
using System.Diagnostics;
using Localization2;
using StringUtils;


namespace CloudClient.Platform
{
	public static class PlatformUtils
	{
		public static bool GetUserAndPassword(out string user, out string password, object icon, string title)
		{
			string auxuser = "";
			string auxpassword = "";
			string auxpin = "";
			// The two-factor field is hidden here and the returned PIN is dropped.
			bool res = GetUserAndPassword(ref auxuser, ref auxpassword, ref auxpin, icon, title, false);
			user = auxuser;
			password = auxpassword;
			return res;
		}
		public static bool GetUserAndPassword(ref string user, ref string password, ref string pin, object icon, string title, bool show2fa)
		{
			// Locals are needed because a lambda cannot capture ref parameters. If the dialog is
			// cancelled, they keep the caller's values, so the ref arguments come back unchanged.
			string auxuser = user;
			string auxpassword = password;
			string auxpin = pin;
			bool res = false;

			CloudClient.Export.Utils.RunOnUIThread(delegate(){
				using (FormSimpleLogin formSimpleLogin = new FormSimpleLogin(title, show2fa, auxuser, auxpassword))
				{
					formSimpleLogin.Icon = (icon as System.Drawing.Icon);
					if (formSimpleLogin.ShowDialog() == DialogResult.OK)
					{
						auxuser = formSimpleLogin.User;
						auxpassword = formSimpleLogin.Password;
						auxpin = formSimpleLogin.Pin;
						res = true;
					}
				}
			});
			user = auxuser;
			password = auxpassword;
			pin = auxpin;
			return res;
		}
		public static bool GetUserAndPasswordSFTP(ref string server, ref string user, ref string password, ref int port, ref string keyfile, ref string privateKeyPassword)
		{
			bool res = false;
			string auxuser = user;
			string auxpassword = password;
			string auxkeyfile = keyfile;
			string auxserver = server;
			string auxprivateKeyPassword = privateKeyPassword;
			int auxport = port;

			CloudClient.Export.Utils.RunOnUIThread(() => {
				using (FormSFTPLogin formLogin = new FormSFTPLogin(auxserver, auxuser, auxpassword, auxport, auxkeyfile, auxprivateKeyPassword))
				{
					if (formLogin.ShowDialog() == DialogResult.OK)
					{
						auxserver = formLogin.Server;
						auxuser = formLogin.User;
						auxpassword = formLogin.Password;
						auxport = formLogin.Port;
						auxkeyfile = formLogin.KeyFile;
						auxprivateKeyPassword = formLogin.PrivateKeyPassword;
						res = true;
					}
				}
			} );
			// Unlike the plain login, the caller's arguments are written back only when the dialog
			// returned OK.
			if (res)
			{
				user = auxuser;
				password = auxpassword;
				server = auxserver;
				port = auxport;
				keyfile = auxkeyfile;
				privateKeyPassword = auxprivateKeyPassword;
			}
			return res;
		}

		public static DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			// Test mode prints only the text and reports OK whatever buttons were requested.
			if (AppServices.AppContext.GetInstance().IsTestMode)
            {
				Shell.ConsoleOutput.Show(text, false);
				return DialogResult.OK;
			}
				return MessageBox.Show(text, caption, buttons, icon);
		}

		//Render an embebedded browser window (to be used in OAuth logins)
		public static void DoAuthLogin(string oauthurl,  string name, int width, int height, Func<string,bool>processUrlCallback, bool getTitle = false, object icon = null)
		{
            CloudClient.Export.Utils.RunOnUIThread(() =>
            {
                CloudClient.Forms.FormOauth oauthWindow = new CloudClient.Forms.FormOauth(oauthurl, name + " Login", width, height, getTitle, icon as Icon);
                // Every loaded page URL goes to the callback, and a true result marks the window
                // to close.
                oauthWindow.OnPageLoaded += (sender, e) => oauthWindow.MustClose = processUrlCallback(e);
                oauthWindow.ShowDialog();
                oauthWindow.Dispose();
            });
        }

        //Abre el browser del sistema, primero activa el server de escucha desde donde se podrá extraer info para el login
        public static void DoAuthExternalLogin(string oauthurl, int port, string name, Func<string, bool> processUrlCallback, bool getTitle = false, object icon = null)
		{
			bool exit=false;

			CloudClient.Forms.FormWait waitWindow = new CloudClient.Forms.FormWait(name, Localizer.GetInstance().TranslateFormat("WEBBROWSERCREDENTIALS", name));

			ExternalBrowserWatcher httpServer = new ExternalBrowserWatcher(port);
			httpServer.OnUrlRequest += (sender, e) => {
				// The flag latches: once true, short-circuiting keeps it true and stops later
				// requests from reaching the callback.
				exit = exit || processUrlCallback(e);
				if (exit) {
					waitWindow.ExternalClose();
				}
			};

			// The listener starts before the browser opens so the redirect to the local port can
			// be received.
			httpServer.Start();
			try {
				Process.Start(oauthurl);
				waitWindow.ShowDialog();
			}
			catch {
				MessageBox.Show("Unable to open default browser to show the login window", SizeFormatter.ProgramNameShort, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}


			httpServer.Stop();

			// The main window is brought back to the front only after a URL was accepted.
			if (exit) {
				ApplicationLauncher.MainApplicationContext.GetInstance().GetFirstWindow().Activate();
			}
		}

		public static void DoCookiesLogin(string url, string name, int width, int height, Func<CookieContainer, string, string, bool> processUrlCallback, List<string>autoclick, object icon = null)
		{
			CloudClient.Export.Utils.RunOnUIThread(() => {
				CloudClient.Forms.FormCookiesLogin cookiesWindow = new CloudClient.Forms.FormCookiesLogin(url, name + " Login", width, height, autoclick, icon as System.Drawing.Icon);
				// The callback gets the page's cookies, its URL and its HTML, and decides whether
				// the window closes.
				cookiesWindow.OnPageLoaded += (sender, e, wurl, html) => cookiesWindow.MustClose = processUrlCallback(e, wurl, html);
				cookiesWindow.ShowDialog();
				cookiesWindow.Dispose();
			});
		}

		public static bool InputBox(string title, string promptText, ref string value, bool ispassword)
		{
			// Test mode prints the prompt and returns false, leaving value untouched.
			if (AppServices.AppContext.GetInstance().IsTestMode) {
				Shell.ConsoleOutput.Show(promptText, false);
				return false;
			}
			DialogResult result = DialogResult.None;
			string invalue = value;
			CloudClient.Export.Utils.RunOnUIThread(()=>{ 
				result = AirExplorer.Utils.InputBox.Show(title, promptText, ref invalue, ispassword); 
			});
			value = invalue;
			return (result == DialogResult.OK);
		}

		/// <summary>
		/// Walks up the Parent chain, starting with the control's parent, and returns the nearest
		/// MainForm ancestor or null at the top. For example, a text box inside a panel on the main
		/// form returns that form on the second call.
		/// </summary>
		public static object GetFormMainParent(Control control)
		{
			if (control.Parent is AppForms.MainForm)
			{
				return control.Parent as AppForms.MainForm;
			}
			if (control.Parent == null)
			{
				return null;
			}
			return GetFormMainParent(control.Parent);
		}
    }
}
