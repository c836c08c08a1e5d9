/*
 * Shows a DummyUsageInfo as a row whose second column mirrors its Comment, refreshes that column
 * whenever the info raises ChangedEvent, and builds a property bag for editing on first request.
 */
using System.Windows.Forms;
using ControlsBase;
using Eds.ObjDir;

namespace SysaTix.ObjDir
{
	/// <summary>
	/// A object directory DummyUsage
	/// </summary>
	public class DummyUsageItem : TreeItem, IHaveProperties
	{
		Eds.ObjDir.DummyUsageInfo dummyUsageInfo;

		public DummyUsageItem(	Eds.ObjDir.DummyUsageInfo dummyUsageInfo ) :
			base( "DummyUsage" )
		{
			this.dummyUsageInfo = dummyUsageInfo;
			// This becomes SubItems[1], since index 0 is the item's own text, and Update writes to
			// that index.
			SubItems.Add(new ListViewItem.ListViewSubItem(this, dummyUsageInfo.Comment));

			dummyUsageInfo.ChangedEvent += new DummyUsageInfo.DummyUsageInfoDelegate( dummyUsageInfo_ChangedEvent );
		}

		public override void Remove()
		{
			// A fresh delegate over the same target and method removes the subscription made in
			// the constructor, so the info stops calling back into a removed row.
			dummyUsageInfo.ChangedEvent -= new DummyUsageInfo.DummyUsageInfoDelegate( dummyUsageInfo_ChangedEvent );
			base.Remove();
		}

		#region IHaveProperties Members

		public CanPropertyBag Property
		{
			get
			{
				if ( propertyBag == null )
					propertyBag = new DummyUsageInfoPropertyBag( dummyUsageInfo );
				return propertyBag;
			}
		}

		#endregion

		private void dummyUsageInfo_ChangedEvent( DummyUsageInfo sender, Eds.ObjDir.DummyUsageInfo.DummyUsageInfoEventArgs args)
		{
			Update();
		}

		private void Update()
		{
			SubItems[1].Text = dummyUsageInfo.Comment;
			Text = "DummyUsage";
		}
		private DummyUsageInfoPropertyBag propertyBag = null;


	}
}
