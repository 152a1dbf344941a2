/*
 * Tracks true wind direction and speed by subscribing, at construction, to two user channels taken
 * from the ChannelManager singleton. Each change handler converts the channel's current value to a
 * double and stores it, as an Angle in degrees or a Speed in metres per second. It then publishes
 * a matching event through EventMediatorFacade. ShutDown unsubscribes both handlers and clears the
 * channel fields. Because the handlers copy the field into a local first, a callback arriving
 * after that is skipped.
 */
using System;

using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.ChannelManager;
using Torrimex.Navsuite.Logging;

using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.EventMediatorPublishableEvents;

namespace Torrimex.Navsuite.DeviceHandlers
{
	//======================================================================
	// WindSensor
	//----------------------------------------------------------------------


	public class WindSensor : IDeviceHandler
	{
		public WindSensor(string name, Guid guid)
		{
			_Name = name;
			_Guid = guid;
			Initialise();
		}


		#region Class Variables 

		private string	_Name;
		private Guid	_Guid;
		
		
		private IChannel	_TrueWindDir;
		private IChannel	_TrueWindSpd;
		private Angle	_TrueWindDirection	=	Angle.Zero;
		private Speed	_TrueWindSpeed		=	new Speed();
	#endregion 
		
		
	#region Properties
		public Angle TrueWindDirection
		{
			get { return _TrueWindDirection; }
		}

		public Speed TrueWindSpeed
		{
			get { return _TrueWindSpeed; }
		}
		
		public string Name
		{
			get { return _Name; }
		}

		public Guid Guid
		{
			get { return _Guid; }
		}

#endregion
		

#region Functions
		private void Initialise()
		{
			_TrueWindDir = ChannelManager.ChannelManager.Instance.GetUserChannelByID("Wind.True.Direction+True");
			_TrueWindDir.CurrentValueChanged +=new EventHandler(_TrueWindDir_CurrentValueChanged);
			
			_TrueWindSpd = ChannelManager.ChannelManager.Instance.GetUserChannelByID("Wind.True.Speed");
			_TrueWindSpd.CurrentValueChanged +=new EventHandler(_TrueWindSpd_CurrentValueChanged);
		}

		private void _TrueWindSpd_CurrentValueChanged(object sender, EventArgs e)
		{
			IChannel channel = _TrueWindSpd;	// ShutDown may clear the field meanwhile
			// Updates are ignored while the channel reports unavailable, so the last known speed
			// stays in place.
			if (channel != null && channel.IsAvailable)
			{				
				double newValue = Convert.ToDouble(channel.CurrentValue);
				_TrueWindSpeed = Speed.MetersPerSecond(newValue);

		
				EventMediatorFacade.Publish(new TrueWindSpeedChangedEventArgs(_TrueWindSpeed));
			}
		}

	
		private void _TrueWindDir_CurrentValueChanged(object sender, EventArgs e)
		{
			IChannel channel = _TrueWindDir;	// ShutDown may clear the field meanwhile
			if (channel != null && channel.IsAvailable)
			{
				double newValue = Convert.ToDouble(channel.CurrentValue);
				_TrueWindDirection = Angle.Deg(newValue);
	

				EventMediatorFacade.Publish(new TrueWindDirectionChangedEventArgs(_TrueWindDirection));
			}
		}
		
		public void ShutDown()
		{
			if (_TrueWindDir != null)
			{
				// Removing with a new delegate instance works because delegate removal matches on
				// target and method, not on the instance.
				_TrueWindDir.CurrentValueChanged -=new EventHandler(_TrueWindDir_CurrentValueChanged);
				_TrueWindDir = null;
			}
			if (_TrueWindSpd != null)
			{
				_TrueWindSpd.CurrentValueChanged -=new EventHandler(_TrueWindSpd_CurrentValueChanged);
				_TrueWindSpd = null;
			}
		}

	#endregion 
	}
}
