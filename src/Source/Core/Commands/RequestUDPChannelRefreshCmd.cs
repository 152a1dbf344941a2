/*
 * Queued command that, when executed, asks the UDP channel listener to send a get request and
 * returns null.
 */
using System;
using Torrimex.Navsuite.CommandQueue;
using Torrimex.Navsuite.UDPChannelDataListener;

namespace Torrimex.Navsuite.Core.Commands
{
	[Serializable]
	public class RequestUDPChannelRefreshCmd : ICommand
	{
		#region ICommand Members

		public object Execute()
		{
			UDPChannelDataListenerFacade.SendUDPRequestGet();

			return null;
		}

		#endregion
	}
}
