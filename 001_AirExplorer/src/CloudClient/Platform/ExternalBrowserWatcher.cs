using System;
using System.Net;
using System.Text;

namespace CloudClient.Platform
{
	/// <summary>
	/// Listens on 127.0.0.1:port for the address the system's browser is sent back to after an
	/// external login, and hands each requested URL to OnUrlRequest.
	/// </summary>
	public class ExternalBrowserWatcher
	{
		private readonly HttpListener listener = new HttpListener();

		public event EventHandler<string> OnUrlRequest;

		public ExternalBrowserWatcher(int port)
		{
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Prefixes.Add("http://localhost:" + port + "/");
		}

		public void Start()
		{
			listener.Start();
			listener.BeginGetContext(OnContext, null);
		}

		public void Stop()
		{
			listener.Close();
		}

		private void OnContext(IAsyncResult result)
		{
			HttpListenerContext context;
			try
			{
				context = listener.EndGetContext(result);
				listener.BeginGetContext(OnContext, null);
			}
			catch (ObjectDisposedException)
			{
				return;
			}
			catch (HttpListenerException)
			{
				return;
			}
			string url = context.Request.Url.ToString();
			// A result posted as a form (POST body) reaches the callback as the query, with the request line's own query after it.
			if (context.Request.HttpMethod == "POST" && context.Request.HasEntityBody)
				using (System.IO.StreamReader reader = new System.IO.StreamReader(context.Request.InputStream, context.Request.ContentEncoding))
					url = url.Split('?')[0] + "?" + reader.ReadToEnd() + (context.Request.Url.Query.Length > 1 ? "&" + context.Request.Url.Query.Substring(1) : "");
			OnUrlRequest?.Invoke(this, url);
			byte[] page = Encoding.UTF8.GetBytes("<html><body>You can close this window now.</body></html>");
			context.Response.ContentType = "text/html; charset=utf-8";
			context.Response.OutputStream.Write(page, 0, page.Length);
			context.Response.Close();
		}
	}
}
