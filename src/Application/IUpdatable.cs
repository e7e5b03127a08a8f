/*
 * Two tick callbacks, each given the elapsed time and returning a flag.
 */
namespace GalsaNia.Core.Application
{
	public interface IUpdatable
	{
		bool TimedUpdate(float dtime);

		bool OnFixedUpdate(float dtime);
	}
}
