/*
 * Follows the water temperature channel. Each change is converted to Celsius, stored, sent to the
 * model server as a WaterTemperatureCmd, and then published as a WaterTemperatureChangedEventArgs.
 * The constructor subscribes to the channel, and ShutDown detaches and clears it.
 */
using System;
using Torrimex.Navsuite.ChannelManager;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.EventMediatorInterface;
using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Torrimex.Navsuite.Core.Commands;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.ModelServer;
using Torrimex.Navsuite.SetupProperties;
using Torrimex.Navsuite.VoyageControl;

namespace Torrimex.Navsuite.DeviceHandlers
{
	/// <summary>
	/// This class provides functionality to get the WaterTemperature.
	/// </summary>
	public class WaterTemperatureSensor: IDeviceHandler
	{
		private string _Name;
		private Guid _Guid;
		private IChannel _WaterTemperatureSensor;

		private readonly object SyncRoot = new object();
		private Temperature _WaterTemp = Temperature.Unknown;

		public WaterTemperatureSensor(string name, Guid guid)
		{
			_Name = name;
			_Guid = guid;

			// Setup for when a water temp becomes available, (ie a data sentence is received)
			Initialise();
		}

		#region IInputDevice Members

		public string Name
		{
			get { return _Name; }
		}

		public Guid Guid
		{
			get { return _Guid; }
		}

		public Temperature WaterTemp
		{
			get {return _WaterTemp;}
		}

		#endregion

		private void Initialise()
		{
			//subscribe to receive data
			_WaterTemperatureSensor = ChannelManager.ChannelManager.Instance.GetUserChannelByID("Temperature.Water");
			_WaterTemperatureSensor.CurrentValueChanged += new EventHandler(_WaterTemperatureSensor_CurrentValueChanged);
		}

		public void ShutDown()
		{
			if (_WaterTemperatureSensor != null)
			{
				// A new delegate built over the same instance and method compares equal to the
				// original, so this removes the handler added in Initialise.
				_WaterTemperatureSensor.CurrentValueChanged -= new EventHandler(_WaterTemperatureSensor_CurrentValueChanged);
				_WaterTemperatureSensor = null;
			}
		}


		private void _WaterTemperatureSensor_CurrentValueChanged(object sender, EventArgs e)
		{
			IChannel channel = _WaterTemperatureSensor;	// ShutDown may clear the field meanwhile
			if (channel != null && channel.IsAvailable)
			{
				lock (SyncRoot)
				{
					double value = Convert.ToDouble(channel.CurrentValue);
					_WaterTemp = Temperature.Celsius(value);
				}
			}
			else
			{
				// No connectivity.
				_WaterTemp = Temperature.Unknown;
			}

			Exception exception;
			// The change event is published only if the command was queued without an exception.
			// When the channel is unavailable, Unknown still goes through both the command and the
			// event.
			ModelServerSingleton.Instance.TryBeginExecuteCommand( new WaterTemperatureCmd(_WaterTemp), out exception );
			if (exception == null)
			{
				EventMediatorFacade.Publish( 
					new WaterTemperatureChangedEventArgs(_WaterTemp) );
			}
		}
	}
}
