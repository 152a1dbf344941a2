/*
 * Queued command that maps a bearing mode to a channel command when built, then applies it and
 * updates bearing formatting.
 */
using System;

using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.ChannelManager;
using Torrimex.Navsuite.SetupProperties;
using Torrimex.Navsuite.Common;
using Torrimex.Navsuite.Common.UnitConversion;

namespace Torrimex.Navsuite.Core.Commands
{
	[Serializable]
	public class UpdateBearingModeCmd : ICommand
	{
		private Command _ChannelBearingCommand;
		private BearingMode _Mode;

		public UpdateBearingModeCmd(Object bearingMode)
		{
            // The argument is parsed through its text, so both enum values and names are accepted;
            // any mode other than Magnetic selects true bearing.
            _Mode = (BearingMode)Enum.Parse(typeof(BearingMode), bearingMode.ToString());

            if (_Mode.Equals(BearingMode.Magnetic))
				_ChannelBearingCommand = Command.ShowMagneticBearing;
			else
				_ChannelBearingCommand = Command.ShowTrueBearing;
		}

		public object Execute()
		{
			ChannelManager.ChannelManager.Instance.SetChannelConfig(_ChannelBearingCommand);

			NauticalFormatProvider.Instance.UpdateBearingMode(_Mode);

			return null;
		}
	}

}
