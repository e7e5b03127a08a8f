/*
 * Tracks which IAsyncCall owns each in-flight WebMessage, keyed by requestId, and handles at most
 * one reply from the IWebMessageQueue per Update. Successful replies go to the call's
 * HandleResult. Failures are resent until tries reaches MaxRetries; the message is then parked in
 * a failed queue and reported as a timeout. After Reset, Update resends one parked message per
 * tick. Once the queue is drained and a success is seen, it announces the reconnection.
 */
using GalsaNia.Core.Messages;
using GalsaNia.Core.Service;
using GalsaNia.Core.Utils;
using System;
using System.Collections.Generic;
using System.Net;

namespace GalsaNia.Core.WebServices
{
	public class WebMessageManager
	{
		private IWebMessageQueue messageQueue;

		private Dictionary<int, IAsyncCall> calls = new Dictionary<int, IAsyncCall>();

		private Queue<WebMessage> _failedMessages = new Queue<WebMessage>();

		private bool _resendFailedMessages;

		public int MaxRetries
		{
			get;
			set;
		}

		public int Timeout
		{
			set
			{
				messageQueue.Timeout = value;
			}
		}

		public int MaxTimeout
		{
			set
			{
				messageQueue.MaxTimeout = value;
			}
		}

		public bool DebugSession
		{
			set
			{
				messageQueue.DebugSession = value;
			}
		}

		public string SessionId
		{
			set
			{
				messageQueue.SessionId = value;
			}
		}

		public WebMessageManager(IWebMessageQueue queue)
		{
			MaxRetries = 2;
			messageQueue = queue;
			messageQueue.Init();
		}

		public void Update()
		{
			if (_resendFailedMessages && _failedMessages.Count > 0)
			{
				// Only one parked message is dequeued per Update, so resends are spread across
				// ticks.
				messageQueue.Send(_failedMessages.Dequeue());
			}
			if (messageQueue != null && messageQueue.HasNewMessages())
			{
				WebMessage webMessage = messageQueue.Receive();
				// The dictionary indexer throws if a reply's requestId was never registered
				// through QueueMessage.
				IAsyncCall asyncCall = calls[webMessage.requestId];
				calls.Remove(webMessage.requestId);
				if (webMessage.status == WebExceptionStatus.Success)
				{
					// Reconnection is announced only while resending is active and every parked
					// message has been sent again.
					if (_resendFailedMessages && _failedMessages.Count <= 0 && webMessage.status == WebExceptionStatus.Success)
					{
						Logger.Log("Connection reestablished: Last Message Status: " + webMessage.status, LogLevel.Warning);
						ServiceLocator.Instance.GetService<IMessageBus>().Publish(new ServerTimeOutMessage(this, true));
						_resendFailedMessages = false;
					}
					asyncCall.HandleResult(webMessage, webMessage.result);
				}
				else if (webMessage.tries < MaxRetries)
				{
					// Trace with MaxRetries 2: QueueMessage set tries to 1, so the first failure
					// gives tries 2, rewrites "msg_" to "r_msg_" and resends; a second failure
					// fails 2 < 2 and falls to the parking branch.
					webMessage.tries++;
					calls[webMessage.requestId] = asyncCall;
					UpdateMessageToResend(webMessage);
					messageQueue.Send(webMessage);
				}
				else
				{
					// The call stays registered, so the parked message's later reply still finds
					// its owner.
					calls[webMessage.requestId] = asyncCall;
					UpdateMessageToResend(webMessage);
					// tries goes back to 1 so that a resent parked message again gets its full set
					// of retries.
					webMessage.tries = 1;
					_failedMessages.Enqueue(webMessage);
					asyncCall.HandleTimeout(webMessage, webMessage.error);
					ServiceLocator.Instance.GetService<IMessageBus>().Publish(new ServerTimeOutMessage(this, false));
					Logger.Log("WebException (" + webMessage.status.ToString() + ") during calling " + webMessage.postData + ": " + webMessage.error, LogLevel.Warning);
				}
			}
		}

		public void Reset()
		{
			messageQueue.Reset();
			// This only sets the flag; the actual resending happens in later Update calls.
			_resendFailedMessages = true;
			Logger.Log("Resetting messaging queue and resending " + _failedMessages.Count + " failed messages", LogLevel.Warning);
		}

		public void QueueMessage(IAsyncCall call, WebMessage message)
		{
			Logger.Log("Queuing message ", LogLevel.Log);
			// Marking the message Success with tries at 1 starts the retry count fresh, even for a
			// message that was sent before.
			message.status = WebExceptionStatus.Success;
			message.tries = 1;
			calls[message.requestId] = call;
			messageQueue.Send(message);
		}

		private void UpdateMessageToResend(WebMessage message)
		{
			if (message.postData != null)
			{
				// The Contains check prevents a second rewrite, since "r_msg_" itself contains
				// "msg_" and Replace would otherwise produce "r_r_msg_".
				if (message.tries > 1 && !message.postData.Contains(MultiAsyncCall.RETRY_MESSAGE_ID_PREFIX))
				{
					message.postData = message.postData.Replace(MultiAsyncCall.BASIC_MESSAGE_ID_PREFIX, MultiAsyncCall.RETRY_MESSAGE_ID_PREFIX);
				}
			}
			else
			{
				Logger.Log("[Resend:b]Need to resend message but cannot add retry message id ...", LogLevel.Warning);
			}
		}
	}
}
