/*
 * Two serializable commands that carry a channel ID and an observer GUID, both typed as object. On
 * Execute they pass these to the ChannelManager singleton to attach or detach that observer, and
 * return the manager's result.
 */
using System;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.ChannelManager;

namespace Torrimex.Navsuite.Core.Commands
{
    [Serializable()]
    public class AttachChannelObserverCmd : ICommand
    {
        private object _ChannelID;
        private object _ObserverGuid;
        public AttachChannelObserverCmd(object channelID, object observerGuid)
        {
            _ChannelID = channelID;
            _ObserverGuid = observerGuid;
        }
        /// <summary>
        /// The manager is looked up through ChannelManager.Instance when the command executes, not
        /// when it is built.
        /// </summary>
        public object Execute()
        {
            return ChannelManager.ChannelManager.Instance.AttachChannelObserver(_ChannelID, _ObserverGuid);
        }
    }
    [Serializable()]
    public class DetachChannelObserverCmd : ICommand
    {
        private object _ChannelID;
        private object _ObserverGuid;
        public DetachChannelObserverCmd(object channelID, object observerGuid)
        {
            _ChannelID = channelID;
            _ObserverGuid = observerGuid;
        }
        public object Execute()
        {
            return ChannelManager.ChannelManager.Instance.DetachChannelObserver(_ChannelID, _ObserverGuid);
        }
    }
}
