/*
 * Shows a FileInfo as a row whose second column mirrors its Comment, keeps that column current
 * through ChangedEvent, and supplies a FileInfoPropertyBag built on first request.
 */
using System.Windows.Forms;
using ControlsBase;
using Eds.ObjDir;

namespace SysaTix.ObjDir
{
	/// <summary>
	/// A object directory file
	/// </summary>
	public class FileItem : TreeItem, IHaveProperties
	{
		Eds.ObjDir.FileInfo fileInfo = null;

		public FileItem( Eds.ObjDir.FileInfo fileInfo ) :
			base( "FileInfo" )
		{
			this.fileInfo = fileInfo;
			SubItems.Add(new ListViewItem.ListViewSubItem(this, fileInfo.Comment));

			fileInfo.ChangedEvent += new Eds.ObjDir.FileInfo.FileInfoDelegate( fileInfo_ChangedEvent );
		}

		public override void Remove()
		{
			fileInfo.ChangedEvent -= new Eds.ObjDir.FileInfo.FileInfoDelegate( fileInfo_ChangedEvent );
			base.Remove();
		}

		#region IHaveProperties Members

		public CanPropertyBag Property
		{
			get
			{
				// The bag is built once and reused, so every caller of Property edits through the
				// same bag.
				if ( propertyBag == null )
					propertyBag = new FileInfoPropertyBag( fileInfo );

				return propertyBag;
			}
		}


		#endregion

		private void fileInfo_ChangedEvent( Eds.ObjDir.FileInfo sender, Eds.ObjDir.FileInfo.FileInfoEventArgs args)
		{
			Update();
		}


		private void Update()
		{
			SubItems[1].Text = fileInfo.Comment;
			// The text is reset from the resource string on each change, replacing the "FileInfo"
			// text passed to the base constructor.
			Text = RM.GetString("fileInfo");
		}

		private FileInfoPropertyBag propertyBag = null;
	}
}
