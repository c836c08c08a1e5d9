namespace SysaTix.ObjDir
{
	using System;
	using System.Windows.Forms;
	using Eds.ObjDir;
	using ControlsBase;

	/// <summary>
	/// Summary description for SubindexItem.
	/// </summary>
	public class SubindexItem : TreeItem, IHaveProperties
	{
		/// <summary>
		/// Gets the Subindex info object this SubindexItem is handling.
		/// </summary>
		public SubindexInfo SubindexInfo
		{
			get { return subindexInfo; }
		}

		/// <summary>
		/// Gets the PropertyDescriptor to use in a PropertyEditor(s)
		/// </summary>
		public CanPropertyBag Property
		{
			// The bag is created on first access and reused until RecreatePropertyBag replaces it.
			get
			{
				if (propertyBag == null)
					propertyBag = new SubindexInfoPropertyBag(subindexInfo);
				return propertyBag;
			}
		}

		/// <summary>
		/// For subindex 10 named "Speed", this gives "a - Speed".
		/// </summary>
		static private string CreateName(SubindexInfo subindexInfo)
		{
			return Convert.ToString(subindexInfo.Subindex, 16)
				+ " - " + subindexInfo.ParameterName;
		}

		/// <summary>
		/// .ctor
		/// </summary>
		/// <param name="subindexInfo">SubindexInfo object to wrap in a TreeListViewItem</param>
		public SubindexItem(SubindexInfo subindexInfo) : base(CreateName(subindexInfo))
		{
			this.subindexInfo = subindexInfo;
			// This becomes SubItems[1], which Update rewrites, so it must be added in the
			// constructor.
			SubItems.Add(
				new ListViewItem.ListViewSubItem(this, BraveNex.CommentEditor.SingleLineStringConverter.FirstLine(subindexInfo.Comment)));
			// OnRemove detaches this handler. A new delegate with the same target and method
			// compares equal, so the removal there matches.
			this.subindexInfo.ChangedEvent +=
				new ObjectInfoBase.ObjectInfoDelegate(subindexInfo_ChangedEvent);
		}

		/* (non-Javadoc)
		 * @see SysaTix.ObjDir.Treeitem.OnRemove()
		 */
		public override void OnRemove()
		{
			subindexInfo.ChangedEvent -= new ObjectInfoBase.ObjectInfoDelegate(subindexInfo_ChangedEvent);
			base.OnRemove();
		}

		//handle changes of the observed SubindexInfo object
		private void subindexInfo_ChangedEvent(ObjectInfoBase sender, ObjectInfoBase.ObjectInfoEventArgs args)
		{
			switch (args.Changed)
			{
				// The Index spec got its default from the subindex number at construction, so the
				// bag is rebuilt to pick up the new number.
				case ObjectInfoBase.ObjectInfoEventArgs.ChangedEle.Subindex:
				{
					//Subindexnumber changed. Update list display, recreate the PropertyBag and move the row to its place
					Update();
					RecreatePropertyBag();
					SubindexItem newSelect = ListView.CheckItem(this);
					// On null nothing is moved. A different item takes over this bag, so the grid
					// keeps showing the same bag, and that item becomes the selection.
					if (newSelect == null)
						break;
					if (newSelect == this)
						return;
					newSelect.propertyBag = propertyBag;
					newSelect.ListView.SingleSelect(newSelect.Index);
					break;
				}
				case ObjectInfoBase.ObjectInfoEventArgs.ChangedEle.ParameterName:
					//Name changed. Update list display
					Update();
					break;
				case ObjectInfoBase.ObjectInfoEventArgs.ChangedEle.Comment:
					//comment changed. Just raise the property changed event to indicate
					//property change
					if (propertyBag != null)
						propertyBag.RaisePropertyChanged();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Holders of the old bag are told which bag replaces it. With no old bag there is nobody
		/// to notify.
		/// </summary>
		private void RecreatePropertyBag()
		{
			CanPropertyBag oldBag = propertyBag;
			propertyBag = new SubindexInfoPropertyBag(subindexInfo);
			if (oldBag != null)
				oldBag.RaiseReplaced(propertyBag);
		}

		//touch members to initiate update of the display 
		private void Update()
		{
			SubItems[1].Text = BraveNex.CommentEditor.SingleLineStringConverter.FirstLine(subindexInfo.Comment);
			Text = CreateName(subindexInfo);
		}

		private SubindexInfo subindexInfo = null;
		private SubindexInfoPropertyBag propertyBag = null;
	}
}
