using System;

namespace GalsaNia.Core.WebServices
{
	public class AsyncCallStub<T>
	{
		public event Action<T> onComplete;

		public event Action<WebError> onError;

		public AsyncCallStub(string method, string url)
		{
		}

		public void FireError(WebError error)
		{
			Action<WebError> action = this.onError;
			if (action != null)
			{
				action(error);
			}
		}

		public void FireResult(T result)
		{
			Action<T> action = this.onComplete;
			if (action != null)
			{
				action(result);
			}
		}
	}
}
