/*
 * Packages a channel ID and a new value into a serializable command. Its Execute passes both to
 * the channel manager singleton's calculated-channel update and returns null.
 */
using System;
using ChannelManager = Torrimex.Navsuite.ChannelManager.ChannelManager;

namespace Torrimex.Navsuite.Core.Commands
{
    [ Serializable()]
    public class UpdateCalculatedChannelCmd : Torrimex.Navsuite.CommandQueue.ICommand
    {
        /// <summary>
        /// Both arguments are stored unchanged, so a null ID or value reaches the channel manager
        /// as is.
        /// </summary>
        public UpdateCalculatedChannelCmd(string channelID, object newValue)
        {
            _ChannelID = channelID;
            _NewValue  = newValue;
        }

        public object Execute()
        {
            ChannelManager.ChannelManager.Instance.HandleCalculatedChannelUpdate(_ChannelID, _NewValue);
            return null;
        }

        private string _ChannelID;
        private object _NewValue;
    }
}
