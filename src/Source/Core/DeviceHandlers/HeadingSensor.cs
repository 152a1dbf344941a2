/*
 * Turns compass channel updates into published heading events. Four channels (true heading,
 * calculated true heading, magnetic heading and magnetic variation) share one change handler. That
 * handler picks a source, stores the heading and its mode, and publishes a
 * HeadingChangedEventArgs. The constructor wires up the channels and the mediator subscription, so
 * a sensor reacts as soon as it is built. ShutDown undoes that wiring. A StopRaisingEventArgs
 * message sets an enabled flag, which the handler reads on its next run.
 */
using System;
using Torrimex.Navsuite.ChannelManager;
using Torrimex.Navsuite.Common;
using Torrimex.Navsuite.EventMediator;
using Torrimex.Navsuite.EventMediatorInterface;
using Torrimex.Navsuite.EventMediatorPublishableEvents;
using Torrimex.Navsuite.Geo;
using Torrimex.Navsuite.SetupProperties;
using Torrimex.Navsuite.VoyageControl;
using Torrimex.Navsuite.Core.DeviceInterfaces;
using Torrimex.Navsuite.EventMediatorPublishableEvents.DevicePublishableEvents;
using Torrimex.Navsuite.Nmea2000;

namespace Torrimex.Navsuite.DeviceHandlers
{
	/// <summary>
	/// This class provides functionality to get the heading.
	/// </summary>
	public class HeadingSensor: IDeviceHandler, IHeadingProvider
	{
		private string _Name;
		private Guid _Guid;
		private IChannel _TrueHeading;
        private IChannel _TrueHeadingCalc;
		private IChannel _MagVar;
		private IChannel _MagHeading;
		private IChannel _Altitude;

		/// <summary>
		/// Holds the last heading taken from a channel, in degrees. It is not reset when the mode
		/// falls back to None.
		/// </summary>
		private Angle _Heading = Angle.Zero;
		private BearingMode _Mode = BearingMode.None;

        private object _HeadingSensorUpdateLocker = new object();

		private bool _Enabled = true;

		public HeadingSensor(string name, Guid guid)
		{
			_Name = name;
			_Guid = guid;

			// Setup for when a heading becomes available, (ie a data sentence is received)
			Initialise();
		}



		#region IHeadingProvider Members

		public string Name
		{
			get { return _Name; }
		}

		public Guid Guid
		{
			get { return _Guid; }
		}

		public Angle Heading
		{
			get { return _Heading; }
		}

		#endregion
	


		/// <summary>
		/// Each subscribed channel raises the same handler, so a change on any one of them re-runs
		/// the whole source selection. This includes a change in magnetic variation alone.
		/// </summary>
		private void Initialise()
		{
			// Registers with the mediator so that StopRaisingEvents is delivered to this instance.
			EventMediatorFacade.Subscribe(this);

			//subscribe to receive data - for True and Magnetic Headings
			_TrueHeading = ChannelManager.ChannelManager.Instance.GetUserChannelByID("Vessel.Heading.Compass+True");
			_TrueHeading.CurrentValueChanged += new EventHandler(_HeadingSensor_CurrentValueChanged);

            _TrueHeadingCalc = ChannelManager.ChannelManager.Instance.GetUserChannelByID("Vessel.Heading.Compass.Calc+True");
            _TrueHeadingCalc.CurrentValueChanged += new EventHandler(_HeadingSensor_CurrentValueChanged);

			_MagHeading = ChannelManager.ChannelManager.Instance.GetUserChannelByID("Vessel.Heading.Compass+Mag");
			_MagHeading.CurrentValueChanged +=new EventHandler(_HeadingSensor_CurrentValueChanged);

			_MagVar = ChannelManager.ChannelManager.Instance.GetUserChannelByID("Mag.Variation+Automatic");
			_MagVar.CurrentValueChanged += new EventHandler(_HeadingSensor_CurrentValueChanged);

			//just get the altitude channel, no subscription
			_Altitude = ChannelManager.ChannelManager.Instance.GetUserChannelByID("Vessel.Altitude-NMEA2000");
		}

		/// <summary>
		/// Handlers are detached before the fields are cleared. If a change still arrives
		/// afterwards, the handler's null checks send it to the None branch.
		/// </summary>
		public void ShutDown()
		{
			EventMediatorFacade.Unsubscribe(this);

			_Mode = BearingMode.None;

			if (_TrueHeading != null)
			{
				_TrueHeading.CurrentValueChanged -= _HeadingSensor_CurrentValueChanged;
				_TrueHeading = null;
			}

            if (_TrueHeadingCalc != null)
            {
                _TrueHeadingCalc.CurrentValueChanged -= _HeadingSensor_CurrentValueChanged;
                _TrueHeadingCalc = null;
            }

			if (_MagVar != null)
			{
				_MagVar.CurrentValueChanged -= _HeadingSensor_CurrentValueChanged;
				_MagVar = null;
			}

			if (_MagHeading != null)
			{
				_MagHeading.CurrentValueChanged -= _HeadingSensor_CurrentValueChanged;
				_MagHeading = null;
			}

			if (_Altitude != null)
			{
				_Altitude = null;
			}
		}
		


		private void _HeadingSensor_CurrentValueChanged(object sender, EventArgs e)
		{
            // This is computed before the enabled check, so the zero-heading event published while
            // disabled still reports whether variation is known. Either the variation channel or
            // the NMEA 2000 listener's calculated value counts.
            bool hasMagVar = (_MagVar != null && _MagVar.IsAvailable) || Nmea2000ChannelDataListener.Instance.CalculatedMagVar.HasValue;

			if (_Enabled)
			{
                bool hasTrueHeading = _TrueHeading != null && _TrueHeading.IsAvailable;
                bool hasTrueHeadingCalc = _TrueHeadingCalc != null && _TrueHeadingCalc.IsAvailable;
				bool hasMagHeading = _MagHeading != null && _MagHeading.IsAvailable;


				// When both true and magnetic readings exist, HeadingPriority decides which to
				// use. For example, with priority Magnetic and the calculated channel available,
				// that channel's value is published in Magnetic mode; otherwise the magnetic
				// channel's value is.
				if (hasTrueHeading && hasMagHeading)
				{
					if (GlobalProperties.Instance.HeadingPriority == BearingMode.True)
						TrueHeading(hasMagVar);
					else
                        MagneticHeading(hasTrueHeadingCalc ? _TrueHeadingCalc.CurrentValue : _MagHeading.CurrentValue, hasMagVar);
				}
				else if (hasTrueHeading)
				{
					TrueHeading(hasMagVar);
				}
                else if (hasTrueHeadingCalc)
                {
                    MagneticHeading(_TrueHeadingCalc.CurrentValue, hasMagVar);
                }
				else if (hasMagHeading)
				{
					MagneticHeading(_MagHeading.CurrentValue, hasMagVar);
				}
				else
				{
					// no data received for True or Mag heading
					_Mode = BearingMode.None;
				}
			}
			else
			{
				// Stop publishing events
				_Mode = BearingMode.None;
			}


			// This covers both the disabled branch and the no-data branch. If a chosen value is
			// not a double, _Mode keeps its earlier value, and this event fires only if that
			// earlier value was None.
			if (_Mode == BearingMode.None)
			{
				EventMediatorFacade.Publish( 
					new HeadingChangedEventArgs(Angle.Zero, BearingMode.None, hasMagVar));
			}
		}


		/// <summary>
		/// Reads the true channel directly. A value of any type other than double is ignored, with
		/// nothing stored or published.
		/// </summary>
		private void TrueHeading(bool hasMagVar)
		{
			if (_TrueHeading.CurrentValue is double)
			{		
				_Heading = Angle.Deg((double)_TrueHeading.CurrentValue);
				_Mode = BearingMode.True;

				EventMediatorFacade.Publish( 
					new HeadingChangedEventArgs(_Heading, BearingMode.True, hasMagVar));
			}
		}


		/// <summary>
		/// Takes the value as an argument, so either the magnetic channel or the calculated true
		/// channel can feed it.
		/// </summary>
		private void MagneticHeading(object headingValue, bool hasMagVar)
		{
			if (headingValue is double)
			{
				_Heading = Angle.Deg((double)headingValue);
				_Mode = BearingMode.Magnetic;
	
				EventMediatorFacade.Publish( 
					new HeadingChangedEventArgs(_Heading, BearingMode.Magnetic, hasMagVar));
			}
		}

		#region Event Handlers

        /// <summary>
        /// Disabling takes effect only on the next channel change. That change then sets the mode
        /// to None and publishes a zero heading.
        /// </summary>
        [EventHandler(typeof(StopRaisingEventArgs))]
		private void StopRaisingEvents(bool stop)
		{
			_Enabled = !stop;
		}

		#endregion Event Handlers
	}
}
