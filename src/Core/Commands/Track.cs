/*
 * Declares the kinds of track operation that can be requested and the criteria by which tracks can
 * be queried.
 */
using Torrimex.Navsuite.CommandQueue;

namespace Torrimex.Navsuite.Core.Commands
{
	[global::System.Reflection.Obfuscation(Feature = "renaming")]
	public enum TrackAction
	{
		None,
		StartNew,
		Terminate,
		Delete,
		Rename,
		Display,
		Arrows,
		AddTrackPoint
	}

	[global::System.Reflection.Obfuscation(Feature = "renaming")]
	public enum TrackQueryType
	{
		ID,
		All,
		Display,
		CreatedAfter
	}
}
