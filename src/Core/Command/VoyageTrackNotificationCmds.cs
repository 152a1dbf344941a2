using System;
using Torrimex.Navsuite.CommandQueue;

namespace Torrimex.Navsuite.Core.Commands
{
	/// <summary>
	/// Flushes and disable route updates.
	/// The client application uses this command to switch off NS route updates to disk 
	/// when it wants DSG to do it instead. This is needed to support rescanning because 
	/// if both try and write at the same time you would have a share violation.
	/// </summary>
	[Serializable]
	public class FlushAndDisableNavigationDataUpdates : ICommand
	{
		#region ICommand Members
		public object Execute()
		{
			try
			{
				NavSpace.RouteLib.Flush();
        NavSpace.UserObjectManager.Flush();

        NavSpace.RouteLib.FlushEnabled = false;
        NavSpace.UserObjectManager.FlushEnabled = false;
			}
			catch(Exception ex)
			{
				Torrimex.Toolkit.ExceptionManagement.ExceptionManager.Publish(ex);
			}
			
			return null;
		}
		#endregion
	}
}
