/*
 * Implemented by components that read their settings from an IConfig.
 */
namespace GalsaNia.Core.Application
{
	public interface IConfigurable
	{
		void Configure(IConfig config);
	}
}
