using System;
using System.Net;
using System.Text;
using System.Threading;

namespace GalsaNia.Core.WebServices
{
	/// <summary>
	/// A small HttpListener server that answers each request with its responder's text as HTML.
	/// </summary>
	public class WebServer
	{
		private readonly HttpListener _listener = new HttpListener();

		private readonly Func<HttpListenerRequest, string> _responder;

		public WebServer(Func<HttpListenerRequest, string> responder, params string[] prefixes)
		{
			_responder = responder;
			foreach (string prefix in prefixes)
			{
				_listener.Prefixes.Add(prefix);
			}
		}

		/// <summary>
		/// Starts listening and serves the requests on a background thread until Stop.
		/// </summary>
		public void Run()
		{
			_listener.Start();
			new Thread(Serve)
			{
				IsBackground = true
			}.Start();
		}

		public void Stop()
		{
			_listener.Stop();
			_listener.Close();
		}

		private void Serve()
		{
			try
			{
				while (_listener.IsListening)
				{
					HttpListenerContext context = _listener.GetContext();
					byte[] buffer = Encoding.UTF8.GetBytes(_responder(context.Request));
					context.Response.ContentType = "text/html; charset=utf-8";
					context.Response.ContentLength64 = buffer.Length;
					context.Response.OutputStream.Write(buffer, 0, buffer.Length);
					context.Response.OutputStream.Close();
				}
			}
			catch (HttpListenerException)
			{
				// Stop ends the wait for the next request.
			}
			catch (ObjectDisposedException)
			{
			}
		}
	}
}
