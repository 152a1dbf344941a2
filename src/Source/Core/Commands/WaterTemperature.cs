/*
 * Queued command that carries a water temperature and, when executed, stores it on the vessel and
 * returns null.
 */
using System;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.VoyageControl;

namespace Torrimex.Navsuite.Core.Commands
{
	#region WaterTemperatureCmd
	[Serializable]
	public class WaterTemperatureCmd : ICommand
	{
		private Temperature _WaterTemp;

		public WaterTemperatureCmd(Temperature waterTemp)
		{
			_WaterTemp = waterTemp;
		}

		#region ICommand members

		public object Execute()
		{
			NavSpace.Vessel.WaterTemperature = _WaterTemp;

			// No result is needed, so null goes back.
			return null;
		}
		#endregion
	}
	#endregion
}
