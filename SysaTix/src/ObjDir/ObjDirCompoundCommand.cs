using Command;
using Eds.ObjDir;

namespace SysaTix.ObjDir
{
	/// <summary>
	/// A compound whose tree selection is taken from the last child that selects an object or
	/// subindex, or another item of the directory.
	/// </summary>
	public class ObjDirCompoundCommand : CompoundCommand, IObjDirCommand
	{
		private bool searchedForCommand = false;
		private IObjDirCommand selectingCommand = null;

		public ObjDirCompoundCommand(string name)
			: base(name)
		{
		}

		private void FindSelectingCommand()
		{
			// Searching backward makes the last selecting child win.
			for(int i = commands.Count - 1; i >= 0; i--)
			{
				IObjDirCommand command = commands[i] as IObjDirCommand;
				if(command == null)
					continue;

				if(command.SelectObject != null || command.SelectItem != CommandSelect.None)
				{
					selectingCommand = command;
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
			// Running changes what the children select, so the cached search result is dropped.
			searchedForCommand = false;
			return base.Do();
		}

		public override bool Undo()
		{
			searchedForCommand = false;
			return base.Undo();
		}

		#endregion

		#region IObjDirCommand Members

		/// <summary>
		/// The search runs lazily on the first read after Do or Undo.
		/// </summary>
		public ObjectInfoBase SelectObject
		{
			get
			{
				if(!searchedForCommand)
					FindSelectingCommand();

				return selectingCommand != null ? selectingCommand.SelectObject : null;
			}
		}

		public CommandSelect SelectItem
		{
			get
			{
				if(!searchedForCommand)
					FindSelectingCommand();

				return selectingCommand != null ? selectingCommand.SelectItem : CommandSelect.None;
			}
		}

		#endregion
	}
}
