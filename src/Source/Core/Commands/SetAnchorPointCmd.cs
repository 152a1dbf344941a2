/*
 * Queued command that sets the vessel anchor from a stored identifier and returns the anchor's Set
 * result.
 */
using System;
using Torrimex.Navsuite.CommandQueue;

namespace Torrimex.Navsuite.Core.Commands
{
	[Serializable]
	public class SetAnchorPointCmd : ICommand
	{
		private Guid _ID;

		public SetAnchorPointCmd(Guid id)
		{
			_ID = id;
		}

		#region ICommand members

		public object Execute()
		{
			return NavSpace.Vessel.Anchor.Set(_ID);
		}

		#endregion
	}
}
