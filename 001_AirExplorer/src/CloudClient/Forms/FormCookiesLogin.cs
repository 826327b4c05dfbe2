using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace CloudClient.Forms
{
	public delegate void CookiesPageLoadedHandler(object sender, CookieContainer cookies, string url, string html);

	/// <summary>
	/// The embedded browser window of a login kept in a web session (PlatformUtils.DoCookiesLogin):
	/// after each page it hands the session's cookies, the address and the page's HTML to
	/// OnPageLoaded, clicks the elements named in autoclick, and closes once MustClose is set.
	/// </summary>
	public class FormCookiesLogin : Form
	{
		private readonly WebBrowser browser = new WebBrowser { Dock = DockStyle.Fill, ScriptErrorsSuppressed = true };
		private readonly List<string> autoclick;

		public event CookiesPageLoadedHandler OnPageLoaded;

		public bool MustClose { get; set; }

		public FormCookiesLogin(string url, string title, int width, int height, List<string> autoclick, Icon icon)
		{
			this.autoclick = autoclick ?? new List<string>();
			Text = title;
			ClientSize = new Size(width, height);
			StartPosition = FormStartPosition.CenterScreen;
			if (icon != null)
			{
				Icon = icon;
			}
			Controls.Add(browser);
			browser.DocumentCompleted += Browser_DocumentCompleted;
			browser.Navigate(url);
		}

		private void Browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			CookieContainer cookies = new CookieContainer();
			string cookieHeader = browser.Document != null ? browser.Document.Cookie : null;
			if (!string.IsNullOrEmpty(cookieHeader))
			{
				cookies.SetCookies(e.Url, cookieHeader.Replace("; ", ","));
			}
			OnPageLoaded?.Invoke(this, cookies, e.Url.ToString(), browser.DocumentText);
			if (MustClose)
			{
				Close();
				return;
			}
			foreach (string id in autoclick)
			{
				HtmlElement element = browser.Document != null ? browser.Document.GetElementById(id) : null;
				if (element != null)
				{
					element.InvokeMember("click");
				}
			}
		}
	}
}
