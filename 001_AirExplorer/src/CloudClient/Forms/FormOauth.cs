using System;
using System.Drawing;
using System.Windows.Forms;

namespace CloudClient.Forms
{
	/// <summary>
	/// The embedded browser window of an OAuth login (PlatformUtils.DoAuthLogin): it opens the
	/// login page, reports each loaded page's address (or its title, when asked) through
	/// OnPageLoaded, and closes once MustClose is set.
	/// </summary>
	public class FormOauth : Form
	{
		private readonly WebBrowser browser = new WebBrowser { Dock = DockStyle.Fill, ScriptErrorsSuppressed = true };
		private readonly bool getTitle;

		public event EventHandler<string> OnPageLoaded;

		public bool MustClose { get; set; }

		public FormOauth(string url, string title, int width, int height, bool getTitle, Icon icon)
		{
			this.getTitle = getTitle;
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
			OnPageLoaded?.Invoke(this, getTitle ? browser.DocumentTitle : e.Url.ToString());
			if (MustClose)
			{
				Close();
			}
		}
	}
}
