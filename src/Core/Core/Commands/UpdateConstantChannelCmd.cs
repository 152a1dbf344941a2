#region Using directives

using System;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.ChannelManager;
#endregion

namespace Torrimex.Navsuite.Core.Commands
{
	/// <summary>
	/// Update Constant Channel command
	/// </summary>
	[Serializable()]
	public class UpdateConstantChannelCmd : ICommand
	{
		#region Member variables
		string _ChannelID;
		object _NewValue;
		#endregion
		
		/// <summary>
		/// Default constructor
		/// </summary>
		public UpdateConstantChannelCmd( string channelID, object newValue )
		{
			_ChannelID = channelID;
			_NewValue = newValue;
		}

		#region ICommand Members

		/// <summary>
		/// Update Constant Channel command execute
		/// </summary>
		public object Execute()
		{			
			ChannelManager.ChannelManager.Instance.HandleConstantChannelUpdate( _ChannelID, _NewValue );
			return null;
		}
		#endregion
	}
}
