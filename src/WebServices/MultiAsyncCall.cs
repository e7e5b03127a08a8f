/*
 * Batches several IAsyncCall and WebMessage pairs into one request. PrepareMessage serializes
 * their post data as one string array through the static RemoteServices.Converter. HandleResult
 * splits the reply array back apart and gives element i to the call added i-th. With exactly one
 * call, it also stamps a fresh "msg_" id as the first parameter, which WebMessageManager can later
 * rewrite to the retry prefix.
 */
using GalsaNia.Core.Utils;
using System;
using System.Collections.Generic;

namespace GalsaNia.Core.WebServices
{
	public class MultiAsyncCall : IAsyncCall
	{
		private class Entry
		{
			public IAsyncCall Call;

			public WebMessage Message;
		}

		public const string BASIC_MESSAGE_ID_PREFIX = "msg_";

		public const string RETRY_MESSAGE_ID_PREFIX = "r_msg_";

		private static uint _lastCallId = 0u;

		private readonly IList<Entry> _calls;

		private readonly string _url;

		public MultiAsyncCall(string url)
		{
			_calls = new List<Entry>();
			_url = url;
		}

		public void AddCall(IAsyncCall call, WebMessage message)
		{
			_calls.Add(new Entry
			{
				Call = call,
				Message = message
			});
		}

		public void HandleResult(WebMessage message, string resultText)
		{
			try
			{
				string[] resultTexts = RemoteServices.Converter.DeserializeObject<string[]>(resultText);
				// Matching is by position, so replies must come in AddCall order; each sub-call
				// receives the batch message, not its own.
				for (int i = 0; i < resultTexts.Length; i++)
				{
					_calls[i].Call.HandleResult(message, resultTexts[i]);
				}
			}
			catch (Exception exception)
			{
				// A NullReferenceException is rethrown without logging; any other failure, such as
				// a reply array longer than the call list, is logged with the raw text and then
				// rethrown.
				if (exception is NullReferenceException)
				{
					throw;
				}
				Logger.Log(exception.GetType().Name + ": " + exception.Message + "\r\nText: " + resultText + "\r\n" + exception.StackTrace, LogLevel.Error);
				throw;
			}
		}

		/// <summary>
		/// Errors and timeouts of the batch are not passed on to the sub-calls.
		/// </summary>
		public void HandleError(string errorText)
		{
		}

		public void HandleTimeout(WebMessage message, string errorText)
		{
		}

		public void PrepareMessage(WebMessage message)
		{
			message.contentType = "application/x-www-form-urlencoded; charset=utf-8";
			message.url = _url;
			if (_calls.Count == 1)
			{
				uint nextCallId = GetNextCallId();
				// Shares the single call's parameter array and post-data object by reference, then
				// replaces params on that shared object.
				message.originalParameters = _calls[0].Message.originalParameters;
				message.currentPostData = _calls[0].Message.currentPostData;
				message.currentPostData.@params = new object[message.originalParameters.Length + 1];
				// Example: originalParameters [a, b] and id 501 give params ["msg_501", a, b].
				message.currentPostData.@params[0] = BASIC_MESSAGE_ID_PREFIX + nextCallId;
				Array.Copy(message.originalParameters, 0, message.currentPostData.@params, 1, message.originalParameters.Length);
				message.BuildPostData();
				message.postData = RemoteServices.Converter.SerializeObject(new[]
				{
					message.postData
				});
			}
			else
			{
				string[] callPostData = new string[_calls.Count];
				int index = 0;
				foreach (Entry call in _calls)
				{
					Logger.Log("[RPC:b]" + call.Message.postData, LogLevel.Log);
					callPostData[index] = call.Message.postData;
					index++;
				}
				message.postData = RemoteServices.Converter.SerializeObject(callPostData);
				Logger.Log("[Resend:b]Resend logic cannot be used for this message because it contains multiple calls: " + message.postData, LogLevel.Warning);
			}
		}

		/// <summary>
		/// Starts from a random value on first use, then counts up by one; at uint.MaxValue it
		/// reseeds so the increment never wraps to 0, e.g. a seed of 1000 yields 1001, 1002 and so
		/// on.
		/// </summary>
		private static uint GetNextCallId()
		{
			if (_lastCallId == 0)
			{
				_lastCallId = (uint)new Random().Next(1, 2147473647);
			}
			if (_lastCallId == uint.MaxValue)
			{
				_lastCallId = (uint)new Random().Next(1, 2147473647);
			}
			_lastCallId++;
			return _lastCallId;
		}
	}
}
