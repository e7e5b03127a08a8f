/*
 * Serves as the base for one typed web request. Call attaches a one-shot pair of success and error
 * handlers, builds a WebMessage through the service's RemoteServices, lets the subclass fill it in
 * PrepareMessage, and queues it. When a reply arrives, WebMessageManager calls HandleResult or
 * HandleTimeout, which record the message being answered before OnComplete or OnError is raised.
 * Each Call's handlers compare that recorded message with their own. With several calls pending on
 * one instance, only the matching one reacts.
 */
using GalsaNia.Core.Messages;
using GalsaNia.Core.Service;
using GalsaNia.Core.Utils;
using System;

namespace GalsaNia.Core.WebServices
{
	/// <summary>
	/// Error payload handed to OnError; HandleError and HandleTimeout fill only message, leaving
	/// code at 0 and data null.
	/// </summary>
	public class WebError
	{
		public string message;

		public int code;

		public object[] data;
	}

	public abstract class AsyncCall<T> : IAsyncCall
	{
		public readonly BaseService Service;

		public readonly string Url;

		private Action<T> OnCompleteInvoker;

		private Action<WebError> OnErrorInvoker;

		// The message whose answer is being handed on, so that each Call takes only its own;
		// null hands it to every pending Call.
		private WebMessage _answeredMessage;

		public string ContentType
		{
			get;
			protected set;
		}

		public event Action<T> OnComplete
		{
			add
			{
				this.OnCompleteInvoker += value;
			}
			remove
			{
				this.OnCompleteInvoker -= value;
			}
		}

		public event Action<WebError> OnError
		{
			add
			{
				this.OnErrorInvoker += value;
			}
			remove
			{
				this.OnErrorInvoker -= value;
			}
		}

		public abstract void HandleResult(WebMessage message, string resultText);

		/// <summary>
		/// The interface entry point stores the message first, so the subclass's HandleResult, and
		/// any FireResult it leads to, is matched against the right Call.
		/// </summary>
		void IAsyncCall.HandleResult(WebMessage message, string resultText)
		{
			this._answeredMessage = message;
			this.HandleResult(message, resultText);
		}

		public abstract void PrepareMessage(WebMessage message, params object[] parameters);

		public AsyncCall(BaseService service, string url)
		{
			this.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
			this.Url = url;
			this.Service = service;
		}

		public void HandleError(string errorText)
		{
			this._answeredMessage = null;
			this.FireError(new WebError
			{
				message = errorText
			});
		}

		public void HandleTimeout(WebMessage message, string errorText)
		{
			// Recording the message limits the timeout to the Call that sent it; FireTimeout then
			// reaches the same OnError handlers as a plain error.
			this._answeredMessage = message;
			this.FireTimeout(new WebError
			{
				message = errorText
			});
		}

		protected virtual void FireError(WebError error)
		{
			this.OnErrorInvoker?.Invoke(error);
		}

		protected virtual void FireTimeout(WebError error)
		{
			this.OnErrorInvoker?.Invoke(error);
		}

		protected void FireResult(T result)
		{
			this.OnCompleteInvoker?.Invoke(result);
		}

		public void Call(Action<T> callback, Action<WebError> errorCallback = null, params object[] @params)
		{
			// Both are declared as null first so that each lambda can refer to the other and
			// remove both.
			Action<T> internalCallback = null;
			Action<WebError> internalErrorCallback = null;
			WebMessage webMessage = null;
			internalCallback = delegate(T response)
			{
				// webMessage is read when the handler runs, not when it is created, so it holds
				// the message assigned further down in Call.
				if (this._answeredMessage != null && this._answeredMessage != webMessage)
				{
					return;
				}
				try
				{
					if (callback != null)
					{
						callback(response);
					}
				}
				finally
				{
					// Removing both handlers in finally makes each Call one-shot: the first
					// matching result or error ends it, even if the callback throws.
					this.OnComplete -= internalCallback;
					this.OnError -= internalErrorCallback;
				}
			};
			this.OnComplete += internalCallback;
			internalErrorCallback = delegate(WebError error)
			{
				if (this._answeredMessage != null && this._answeredMessage != webMessage)
				{
					return;
				}
				try
				{
					if (errorCallback != null)
					{
						errorCallback(error);
					}
				}
				finally
				{
					this.OnComplete -= internalCallback;
					this.OnError -= internalErrorCallback;
				}
			};
			this.OnError += internalErrorCallback;
			// The message is created only after both handlers are attached, and PrepareMessage
			// fills it from the caller's params before RemoteServices queues it together with this
			// call.
			webMessage = this.Service.RemoteServices.CreateMessage();
			this.PrepareMessage(webMessage, @params);
			this.Service.RemoteServices.QueueMessage(this, webMessage);
		}
	}
}
