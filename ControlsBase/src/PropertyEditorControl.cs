using System;
using System.Windows.Forms;

namespace ControlsBase
{
	/// <summary>
	/// The property editor: a PropertyGrid showing the selected property bags, with a toolbar
	/// button that switches bags offering it (ShowToolbar) between their values and their
	/// comments. It follows the bags' PropertyChanged and Replaced events.
	/// </summary>
	public class PropertyEditorControl : UserControl, IPropertyEditor
	{
		private PropertyGrid propertyGrid;
		private ToolStrip toolStrip;
		private ToolStripButton commentButton;
		private CanPropertyBag[] bags;
		private bool showComments;

		public PropertyEditorControl()
		{
			propertyGrid = new PropertyGrid();
			propertyGrid.Dock = DockStyle.Fill;
			propertyGrid.ToolbarVisible = false;

			commentButton = new ToolStripButton(RM.GetString("propertyEditor.comments"));
			commentButton.CheckOnClick = true;
			commentButton.CheckedChanged += commentButton_CheckedChanged;

			toolStrip = new ToolStrip(new ToolStripItem[] { commentButton });
			toolStrip.GripStyle = ToolStripGripStyle.Hidden;
			toolStrip.Dock = DockStyle.Top;
			toolStrip.Visible = false;

			Controls.Add(propertyGrid);
			Controls.Add(toolStrip);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Detach();
			base.Dispose(disposing);
		}

		/// <summary>
		/// True shows the comments of bags that have them instead of their values.
		/// </summary>
		public bool ShowComments
		{
			get { return showComments; }
			set
			{
				if (showComments == value)
					return;
				showComments = value;
				commentButton.Checked = value;
				if (bags != null)
				{
					foreach (CanPropertyBag bag in bags)
						bag.Refresh(this);
					propertyGrid.SelectedObjects = bags;
				}
			}
		}

		public GridItem ParentGridItem
		{
			get
			{
				GridItem item = propertyGrid.SelectedGridItem;
				return item != null ? item.Parent : null;
			}
		}

		/// <summary>
		/// Shows the bags; null or an empty array clears the editor.
		/// </summary>
		public void SelectProperties(CanPropertyBag[] properties)
		{
			Detach();
			bags = properties != null && properties.Length > 0 ? properties : null;
			bool toolbar = false;
			if (bags != null)
			{
				foreach (CanPropertyBag bag in bags)
				{
					bag.PropertyChanged += bag_PropertyChanged;
					bag.Replaced += bag_Replaced;
					if (bag.ShowToolbar != ShowPropertyToolbar.None)
						toolbar = true;
				}
			}
			toolStrip.Visible = toolbar;
			propertyGrid.SelectedObjects = bags;
		}

		private void Detach()
		{
			if (bags == null)
				return;
			foreach (CanPropertyBag bag in bags)
			{
				bag.PropertyChanged -= bag_PropertyChanged;
				bag.Replaced -= bag_Replaced;
			}
		}

		/// <summary>
		/// Reads the shown values again.
		/// </summary>
		public override void Refresh()
		{
			base.Refresh();
			propertyGrid.Refresh();
		}

		void IPropertyEditor.Focus()
		{
			propertyGrid.Focus();
		}

		/// <summary>
		/// Selects the grid row with that label, if there is one.
		/// </summary>
		public void Select(string name)
		{
			GridItem root = propertyGrid.SelectedGridItem;
			if (root == null)
				return;
			while (root.Parent != null)
				root = root.Parent;
			GridItem found = Find(root, name);
			if (found != null)
				propertyGrid.SelectedGridItem = found;
		}

		private static GridItem Find(GridItem item, string name)
		{
			if (item.GridItemType == GridItemType.Property && item.Label == name)
				return item;
			foreach (GridItem child in item.GridItems)
			{
				GridItem found = Find(child, name);
				if (found != null)
					return found;
			}
			return null;
		}

		private void commentButton_CheckedChanged(object sender, EventArgs e)
		{
			ShowComments = commentButton.Checked;
		}

		private void bag_PropertyChanged(object sender, EventArgs e)
		{
			if (InvokeRequired)
				BeginInvoke(new MethodInvoker(propertyGrid.Refresh));
			else
				propertyGrid.Refresh();
		}

		/// <summary>
		/// The new bag takes the old one's place in the selection.
		/// </summary>
		private void bag_Replaced(object sender, CanPropertyBag.ReplacedEventArgs e)
		{
			if (bags == null)
				return;
			CanPropertyBag[] newBags = (CanPropertyBag[])bags.Clone();
			int index = Array.IndexOf(newBags, sender);
			if (index == -1)
				return;
			newBags[index] = e.NewPropertyBag;
			SelectProperties(newBags);
		}
	}
}
