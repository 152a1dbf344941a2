#region Using directives

using System;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.ChannelManager;

#endregion

namespace Torrimex.Navsuite.Core.Commands
{
    /// <summary>
    /// Command that notifies the model server that there is no data.
    /// </summary>
    [Serializable()]
    public class NoDataCmd : ICommand
    {
        #region ICommand Members

        /// <summary>
        /// No Position command execute
        /// </summary>
        public object Execute()
        {
            // With no data available, calculated channels are cleared so stale values do not
            // persist; nothing is returned.
            NavSpace.ClearCalculatedChannels();
            return null;
        }
        #endregion
    }
}
