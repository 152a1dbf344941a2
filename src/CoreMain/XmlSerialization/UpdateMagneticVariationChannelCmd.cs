/*
 * Command that stores an untyped new variation value at construction. When executed, it hands that
 * value unchanged to the ChannelManager singleton's magnetic variation channel update and returns
 * null.
 */
using System;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.ChannelManager;
using Torrimex.Navsuite.Geo;

namespace Torrimex.Navsuite.Core.Commands
{
    [Serializable()]
    public class UpdateMagneticVariationChannelCmd : ICommand
    {
        private object _NewValue;
        public UpdateMagneticVariationChannelCmd(object newValue)
        {
            _NewValue = newValue;
        }
        public object Execute()
        {
            ChannelManager.ChannelManager.Instance.HandleMagneticVariationChannelUpdate(_NewValue);
            return null;
        }
    }
}
