/*
 * Acts as the front end for sending web messages. Configure sets the endpoint, credentials and
 * queue limits. QueueMessage stamps each message with auth, content type, URL and gzip headers
 * before handing it to a WebMessageManager. TimedUpdate pumps that manager on each tick once
 * SetUpdater has registered it. Configure must run before QueueMessage, because QueueMessage reads
 * Credentials.Length.
 */
using GalsaNia.Core.Application;
using GalsaNia.Core.Service;
using GalsaNia.Core.Utils;
using System;
using System.Net;
using System.Text;

namespace GalsaNia.Core.WebServices
{
	public class RemoteServices : IRemoteServices, IUpdatable, IConfigurable
	{
		private WebServer _ws;

		protected WebMessageManager Queue
		{
			get;
			set;
		}

		public string Endpoint
		{
			get;
			set;
		}

		public string Credentials
		{
			get;
			set;
		}

		/// <summary>
		/// Static, so the converter given to the most recently constructed instance is the one that
		/// WebMessage.BuildPostData and MultiAsyncCall use.
		/// </summary>
		public static IJsonConverter Converter
		{
			get;
			set;
		}

		public RemoteServices(IJsonConverter converter, IWebMessageQueue queue)
		{
			Queue = new WebMessageManager(queue);
			Converter = converter;
		}

		public void Configure(IConfig config)
		{
			Endpoint = config.GetValue("remote/endpoint");
			Credentials = config.GetValue("remote/credentials");
			// int.Parse and bool.Parse throw if a key holds no valid number or boolean, which
			// leaves the later settings unapplied.
			Queue.MaxRetries = int.Parse(config.GetValue("maxRetries"));
			Queue.Timeout = int.Parse(config.GetValue("timeout"));
			Queue.MaxTimeout = int.Parse(config.GetValue("maxTimeout"));
			Queue.DebugSession = bool.Parse(config.GetValue("debug/debugsession"));
			Queue.SessionId = config.GetValue("debug/sessionid");
			Logger.Log("[RPC:g]Endpoint set to " + Endpoint + " maxTimeouts: " + Queue.MaxRetries, LogLevel.Log);
		}

		public static string SendResponse(HttpListenerRequest request)
		{
			// Builds the page text from the raw URL followed by each query key and value, and
			// HTML-encodes it before placing it in the fixed page.
			string text = request.RawUrl;
			foreach (string key in request.QueryString.AllKeys)
			{
				text = text + key + ": " + request.QueryString[key];
			}
			return string.Format("<HTML><BODY>My web page.<br>{0}</BODY></HTML>", WebUtility.HtmlEncode(text));
		}

		public void SetUpdater(IUpdater updater)
		{
			updater.AddUpdatable(this);
		}

		public bool TimedUpdate(float dtime)
		{
			Queue.Update();
			return true;
		}

		public bool OnFixedUpdate(float dtime)
		{
			return true;
		}

		public void ResetQueueTries()
		{
			Queue.Reset();
		}

		public WebMessage CreateMessage()
		{
			return WebMessage.CreateMessage();
		}

		public void QueueMessage(IAsyncCall call, WebMessage message)
		{
			Logger.Log("[Remoting:m]Message " + message + " queued.", LogLevel.Log);
			if (Credentials.Length > 0)
			{
				// Basic authentication: the credentials string is encoded with Encoding.Default,
				// then Base64; an empty string adds no header.
				string credentials = Convert.ToBase64String(Encoding.Default.GetBytes(Credentials));
				message.headers["Authorization"] = "Basic " + credentials;
			}
			message.contentType = "application/x-www-form-urlencoded; charset=utf-8";
			// Every message is sent to Endpoint, replacing any url set earlier, for example by
			// MultiAsyncCall.PrepareMessage.
			message.url = Endpoint;
			message.headers["Accept-Encoding"] = "gzip";
			Logger.Log("[RPC:b]" + message.postData, LogLevel.Log);
			Queue.QueueMessage(call, message);
		}
	}
}
