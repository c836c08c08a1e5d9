/*
 * Groups several commands so the tree can ask the whole group which command or folder to select.
 * The answer comes from the last child that names a selection target; it is looked up on the first
 * property read and cached until the next Do or Undo clears the cache.
 */
using Command;

namespace SysaTix.CANOpenTree
{
	public class CANOpenTreeCompoundCommand : CompoundCommand, ICANOpenTreeCommand
	{
		private bool searchedForCommand = false;
		private ICANOpenTreeCommand selectingCommand = null;


		public CANOpenTreeCompoundCommand(string name)
			: base(name)
		{
		}

		/// <summary>
		/// Walks the children from newest to oldest, so the last selecting child wins, and skips
		/// children that are not tree commands. When none selects anything, null is cached so later
		/// reads do not rescan.
		/// </summary>
		private void FindSelectingCommand()
		{
			for(int i = commands.Count - 1; i >= 0; i--) // search backward
			{
				if(!(commands[i] is ICANOpenTreeCommand))
					continue;

				ICANOpenTreeCommand treeCommand = (ICANOpenTreeCommand)commands[i];
				if(treeCommand.SelectCommand != null || treeCommand.SelectFolder != null)
				{
					selectingCommand = treeCommand;
					searchedForCommand = true;
					return;
				}
			}

			selectingCommand = null;
			searchedForCommand = true;
		}

		#region overrides

		public override bool Do()
		{
			// Reset before running, because the selecting child is looked up again after the group
			// changes state.
			searchedForCommand = false;
			return base.Do();
		}

		public override bool Undo()
		{
			searchedForCommand = false;
			return base.Undo();
		}

		#endregion

		#region ICANOpenTreeCommand Member

		public CANCommand SelectCommand
		{
			get
			{
				if(!searchedForCommand)
					FindSelectingCommand();

				return selectingCommand != null ? selectingCommand.SelectCommand : null;
			}
		}

		public CANFolder SelectFolder
		{
			get
			{
				if(!searchedForCommand)
					FindSelectingCommand();

				return selectingCommand != null ? selectingCommand.SelectFolder : null;
			}
		}

		#endregion
	}
}
