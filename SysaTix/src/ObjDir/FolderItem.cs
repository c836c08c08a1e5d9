/*
 * A plain tree node that carries only its text and always reports DrawPlus as true.
 */
using System.Windows.Forms;
using ControlsBase;

namespace SysaTix.ObjDir
{
	/// <summary>
	/// A object directory folder
	/// </summary>
	public class FolderItem : TreeItem
	{
		public FolderItem( string text ) :
			base( text )
		{
		}

        public override bool DrawPlus
        {
            get
            {
                return true;
            }
        }
	}
}
