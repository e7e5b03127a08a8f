/*
 * Carries one request and its reply through the queue: post data before and after serialization,
 * target URL, headers, and the status, error and retry count that the queue fills in.
 */
using System.Collections.Generic;
using System.Net;

namespace GalsaNia.Core.WebServices
{
	public class WebMessagePostData
	{
		public string source;

		public string method;

		public object[] @params;

		public int id;

		public bool resend;
	}

	public class WebMessage
	{
		private static int _lastRequestId = 0;

		public object[] originalParameters;

		public WebMessagePostData currentPostData;

		public string postData;

		public string url;

		public string result;

		public string error;

		public int requestId;

		public WebExceptionStatus status;

		public int tries;

		public string contentType;

		public IDictionary<string, string> headers = new Dictionary<string, string>();

		private WebMessage()
		{
		}

		public static WebMessage CreateMessage()
		{
			// Ids start at 1 and rise by one per message; WebMessageManager keys pending calls by
			// them.
			return new WebMessage
			{
				requestId = ++_lastRequestId
			};
		}

		public void BuildPostData()
		{
			// Overwrites postData with currentPostData serialized by the shared static converter.
			postData = RemoteServices.Converter.SerializeObject(currentPostData);
		}

		public override string ToString()
		{
			return string.Format("Url: {0}", url);
		}
	}
}
