using System;
using Torrimex.Navsuite.ChannelManager;
using Torrimex.Navsuite.CommandQueue;

namespace Torrimex.Navsuite.Core.Commands
{
	/// <summary>
	/// Returns a cloned collection of groups and channels, used for enumerating and reading, not for setting state. 
	/// </summary>
	[Serializable]
	public class GetChannelsCollectionCmd : ICommand
	{
		public object Execute()
		{
			return ChannelManager.ChannelManager.Instance.GetClonedClientChannels();			// READ ONLY!
		}
	}
}
