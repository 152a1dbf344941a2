/*
 * Command that turns a variation source choice into a channel configuration command at
 * construction. When executed, it applies that command through the ChannelManager singleton.
 */
using System;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.ChannelManager;

namespace Torrimex.Navsuite.Core.Commands
{
    [Serializable()]
    public class UpdateVariationSourceCmd : ICommand
    {
        private Command _ChannelVariationSource;
        public UpdateVariationSourceCmd(object variationSource)
        {
            // A null or unrelated argument fails the unboxing cast, and every value other than
            // BuiltInSensor selects CALCULATEDVARIATION.
            if (((MagneticVariationSource)variationSource) == MagneticVariationSource.BuiltInSensor)
                _ChannelVariationSource = Command.SENSORVARIATION;
            else
                _ChannelVariationSource = Command.CALCULATEDVARIATION;
        }
        public object Execute()
        {
            ChannelManager.ChannelManager.Instance.SetChannelConfig(_ChannelVariationSource);
            return null;
        }
    }
}
