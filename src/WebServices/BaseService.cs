/*
 * Holds a service name and its IRemoteServices; BuildUrl appends a method path directly to the
 * endpoint and adds no separator.
 */
namespace GalsaNia.Core.WebServices
{
	public class BaseService
	{
		public IRemoteServices RemoteServices
		{
			get;
			private set;
		}

		public string Name
		{
			get;
			private set;
		}

		public BaseService(IRemoteServices remoting, string name)
		{
			Name = name;
			RemoteServices = remoting;
		}

		public string BuildUrl(string methodUrl)
		{
			return RemoteServices.Endpoint + methodUrl;
		}
	}
}
