using System;

namespace GalsaNia.Core.WebServices
{
	/// <summary>
	/// Keeps result and error events that only its own FireResult and FireError raise; the
	/// constructor ignores its arguments.
	/// </summary>
	public class AsyncCallStub<T>
	{
		public event Action<T> onComplete;

		public event Action<WebError> onError;

		public AsyncCallStub(string method, string url)
		{
		}

		public void FireError(WebError error)
		{
			this.onError?.Invoke(error);
		}

		public void FireResult(T result)
		{
			this.onComplete?.Invoke(result);
		}
	}
}
