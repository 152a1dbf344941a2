/*
 * Device handler that holds a name and a Guid given at construction and exposes both read-only; it
 * has no other behavior.
 */
using System;
using Torrimex.Navsuite.ChannelManager;
using Torrimex.Navsuite.EventMediatorPublishableEvents;

namespace Torrimex.Navsuite.DeviceHandlers
{
	//======================================================================
	// Camera
	//----------------------------------------------------------------------


	public class Camera : IDeviceHandler
	{
		/// <summary>
		/// Neither argument is checked, so a null name or Guid.Empty is stored as given.
		/// </summary>
		public Camera(string name, Guid guid)
		{
			_Name = name;
			_Guid = guid;
		}


		#region Class Variables 
		
		private string	_Name;
		private Guid	_Guid;
		

#endregion	
		
	#region Properties
		public string Name
		{
			get { return _Name; }
		}

		public Guid Guid
		{
			get { return _Guid; }
		}
#endregion
	}
}
