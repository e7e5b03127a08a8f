/*
 * How an input mode is stopped: committing its work or cancelling it.
 */
namespace GalsaNia.Core.Game.Input
{
	public enum InputModeStop
	{
		Commit,
		Cancel
	}
}
