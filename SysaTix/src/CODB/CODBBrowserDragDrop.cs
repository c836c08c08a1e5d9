/*
 * Makes a CODBBrowser a drag source: when a drag starts, the browser's selected object and
 * subindex entries are packed into a CODBDataObject under the "CODBBrowser" format. The drag-over,
 * leave and drop handlers are overridden with empty bodies.
 */
using System;
using System.Windows.Forms;
using Eds.CODB;

namespace SysaTix.CODB
{
	public class CODBBrowserDragDrop:DragDropBase
	{
		private CODBBrowser tree;

		public CODBBrowserDragDrop(CODBBrowser tree) : base(tree)
		{
			this.tree = tree;
		}

		protected override DataObject CreateDataObject(out DragDropEffects allowedEffects)
		{
			allowedEffects = DragDropEffects.All;

			ObjectEntry[] objectEntrys;
			ImportSubindexEntry[] subindexEntrys;
			tree.CollectSelected(out objectEntrys, out subindexEntrys);

			return new DataObject(CODBDataObject.Format.Name, new CODBDataObject(objectEntrys, subindexEntrys));
		}

		protected override void OnDragOver(object sender, DragEventArgs e)
		{
		}
		
		protected override void OnDragLeave(object sender, EventArgs e)
		{
		}

		protected override void OnDragDrop(object sender, DragEventArgs e)
		{
		}
	}

	/// <summary>
	/// Plain holder that pairs the two selected-entry arrays; its fields are the same array
	/// references that were passed to the constructor.
	/// </summary>
	public class CODBDataObject
	{
		public static readonly DataFormats.Format Format = DataFormats.GetFormat("CODBBrowser");

		public ObjectEntry[] ObjectEntrys;
		public ImportSubindexEntry[] SubindexEntrys;

		public CODBDataObject(ObjectEntry[] objectEntrys, ImportSubindexEntry[] subindexEntrys)
		{
			ObjectEntrys = objectEntrys;
			SubindexEntrys = subindexEntrys;
		}
	}
}
