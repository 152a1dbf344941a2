/*
 * Lists the four ways FollowCommand can move a vessel along its route.
 */
namespace Torrimex.Navsuite.Core.Commands
{
	[global::System.Reflection.Obfuscation(Feature = "renaming")]
	public enum FollowAction
	{
		GoTo,
		GoFrom,
		Previous,
		Next
	}
}
