/*
 * Queued command that carries a depth and, when executed, writes it to the vessel's
 * depth-below-water property.
 */
using System;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.VoyageControl;

namespace Torrimex.Navsuite.Core.Commands
{
	/// <summary>
	/// Command to update depth value in VoyageModel.
	/// </summary>
	[Serializable]
	public class DepthCmd : ICommand
	{
		private Depth _Depth;

		public DepthCmd(Depth depth)
		{
			_Depth = depth;
		}

		#region ICommand members

		public object Execute()
		{
			NavSpace.Vessel.DepthBelowWater = _Depth;

			// No result is needed, so the queue receives null.
			return null;
		}
		#endregion
	}
}
