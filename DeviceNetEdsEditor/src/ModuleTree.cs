/*
 * Shows an EDS editor project as a tree list: one entry per rack at the top, whose module children
 * are loaded only while the rack is expanded, then an all-modules group and a linear-EDS group.
 * Init builds the tree from the project and hooks the rack-field events of every module, so edits
 * to a module's rack keys move it into or out of expanded racks. Selection, the context menu and
 * toolbar buttons create or delete project entries and report the chosen EDS through the ShowEds
 * event. The nested item classes keep their text in step with the product name and unhook their
 * handlers when removed.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using Eds.DeviceNet;
using Eds.DeviceNet.Collections;

namespace DeviceNetEdsEditor {
	public class ModuleTree : TreeListView {
		public delegate void ShowEdsDelegate(object sender, ShowEdsEventArgs args);
		/// <summary>
		/// Carries the EDS to show; ShowSource is true only from the context menu's show-source
		/// entry, and false for selection changes and newly created entries.
		/// </summary>
		public class ShowEdsEventArgs : EventArgs {
			public EdsEditorPrj.EdsItem Eds;
			public bool ShowSource;
			public ShowEdsEventArgs(EdsEditorPrj.EdsItem eds, bool showSource) {
				this.Eds = eds;
				this.ShowSource = showSource;
			}
		}
		public event ShowEdsDelegate ShowEds;
		private HelpProvider helpProvider1;

		/// <summary>
		/// Does nothing when no handler is attached.
		/// </summary>
		private void RaiseShowEds(EdsEditorPrj.EdsItem eds, bool showSource) {
			if(ShowEds != null) ShowEds(this, new ShowEdsEventArgs(eds, showSource));
		}
		/// <summary>
		/// Project the tree was last built from by Init; every add, delete and lookup goes through
		/// it.
		/// </summary>
		private EdsEditorPrj edsEditorPrj;
		private TreeListViewItem allModulesItem;
		private TreeListViewItem linearEdsItem;

		private bool disposed = false;
		/// <summary>
		/// Set by a right-button press so OnMouseUp opens the menu only when the press and the
		/// release were both right-button events on this control.
		/// </summary>
		private bool rDown = false;
		private bool updateProperties = false;

		public ModuleTree() {
			InitializeComponent();
			this.BorderStyle = BorderStyle.None;
			this.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			ShowRootLines = false;
			ColumnHeader ch = new ColumnHeader();
			ch.Text = RM.GetString("modules");
			ch.Width = 300;
			this.Columns.Add(ch);
			Application.Idle += new EventHandler(Application_Idle);
		}
		private enum Images {
			New, // not used
		}
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList imageList1;

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ModuleTree));
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// helpProvider1
			// 
			this.helpProvider1.HelpNamespace = ApplicationSettings.App.Help;
			this.helpProvider1.SetHelpKeyword(this, "moduleoverview.html");
			this.helpProvider1.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.Topic);
			this.helpProvider1.SetShowHelp(this, true);

		}

		protected override void Dispose(bool disposing) {
			// The flag makes a second Dispose call return at once, so Closing and components are
			// torn down only once.
			if(disposed)
				return;
			disposed = true;

			if(disposing) {
				if(components != null) {
					components.Dispose();
				}
				// Closing runs only on explicit disposal, when the item objects and their event
				// hooks are still valid to touch.
				Closing();
			}
			base.Dispose(disposing);
		}

		public void Init(EdsEditorPrj edsEditorPrj) {
			// Clears any previous project's items first, so Init can be called again to rebuild
			// the tree.
			Closing();
			this.edsEditorPrj = edsEditorPrj;
			// Racks go first, then the all-modules group, then the linear group; AddRack depends
			// on this order to insert new racks above the all-modules entry.
			foreach(EdsEditorPrj.Rack rack in edsEditorPrj.GetRacks()) this.Items.Add(new RackItem(edsEditorPrj, rack));
			allModulesItem = new TreeListViewItem(RM.GetString("allModules"));
			Items.Add(allModulesItem);
			foreach(EdsEditorPrj.Module module in GetAllModules()) {
				// A module without an EDS is skipped, and the assert flags it in debug builds.
				if(module.Eds == null) {
					System.Diagnostics.Debug.Assert(false);
					continue;
				}

				this.allModulesItem.Items.Add(new ModuleItem(module));
				// These tree-level handlers let rackFields_Modified add a module under a matching
				// expanded rack once one of its rack fields changes.
				module.Eds.ModularSection.Racks.Inserted += new CollectionWithEvents.CollectionChange(Racks_Inserted);
				module.Eds.ModularSection.Racks.Removed += new CollectionWithEvents.CollectionChange(Racks_Removed);
				foreach(RackFields rackFields in module.Eds.ModularSection.Racks) AttachRacksFields(rackFields);
			}
			linearEdsItem = new TreeListViewItem(RM.GetString("linearEDSFiles"));
			this.Items.Add(linearEdsItem);
			foreach(EdsEditorPrj.Linear linear in edsEditorPrj.GetLinear()) {
				if(linear.Eds == null) {
					System.Diagnostics.Debug.Assert(false);
					continue;
				}
				this.linearEdsItem.Items.Add(new LinearItem(linear));
			}
		}

		private void Racks_Inserted(int index, object value) {
			AttachRacksFields((RackFields)value);
		}
		/// <summary>
		/// The rack list of a module lost an entry, so every child of every expanded rack is
		/// rechecked and removed if its module no longer names that rack.
		/// </summary>
		private void Racks_Removed(int index, object value) {
			DetachRacksFields((RackFields)value);
			foreach(TreeListViewItem item in Items) {
				if(!(item is RackItem) || !item.IsExpanded) continue;
				// Copied to an array because RemoveModuleIfInvalid can remove children while they
				// are being walked.
				TreeListViewItem[] items = ((RackItem)item).Items.ToArray();
				foreach(ModuleItem module in items) module.RemoveModuleIfInvalid();
			}
		}

		private void AttachRacksFields(RackFields rackFields) {
			rackFields.Modified += new RackFields.ModifiedDelegate(rackFields_Modified);
		}
		private void DetachRacksFields(RackFields rackFields) {
			rackFields.Modified -= new RackFields.ModifiedDelegate(rackFields_Modified);
		}
		/// <summary>
		/// Handles a change to a rack entry inside some module's EDS: finds the module that owns
		/// that entry and the top-level rack whose key equals the entry's new key, then adds the
		/// module under that rack.
		/// </summary>
		private void rackFields_Modified(object sender, RackFields.ModifiedArgs args) {
			EdsEditorPrj.Module satisfies = null;
			foreach(EdsEditorPrj.Module module in GetAllModules()) {
				foreach(RackFields rackFields in module.Eds.ModularSection.Racks)
					if(rackFields == args.Rack) {
						satisfies = module;
						break;
					}
				if(satisfies != null) break;
			}

			RackItem rackItem = null;
			// Built from the entry's values after the change, so the module goes under the rack it
			// now names.
			ElectronicKey rackKey = new ElectronicKey(args.Rack.VendorID, args.Rack.ProdType, args.Rack.ProdCode, args.Rack.MajorRev, args.Rack.MinorRev);
			foreach(TreeListViewItem item in Items) {
				if(!(item is RackItem)) continue;
				RackItem ri = (RackItem)item;
				if(ri.Rack.EdsInfo.Key == rackKey) {
					rackItem = ri;
					break;
				}
			}
			// If no module owns args.Rack, satisfies stays null, and nothing is added.
			if(satisfies == null || rackItem == null || !rackItem.IsExpanded) return;
			// Stops if the module is already a child, so a repeated change adds no duplicate.
			foreach(ModuleItem moduleItem in rackItem.Items)
				if(moduleItem.Module == satisfies) return;
			rackItem.Items.Add(new ModuleItem(satisfies));
		}

		/// <summary>
		/// Merges the project's module list with each rack's modules and drops duplicates by using
		/// the modules as hashtable keys; the returned order follows the hashtable and is not
		/// defined.
		/// </summary>
		private EdsEditorPrj.Module[] GetAllModules() {
			Hashtable ht = new Hashtable();
			foreach(EdsEditorPrj.Module module in edsEditorPrj.GetAllModules()) ht[module] = null;
			foreach(EdsEditorPrj.Rack rack in edsEditorPrj.GetRacks()) {
				foreach(EdsEditorPrj.Module module in edsEditorPrj.GetModules(rack)) ht[module] = null;
			}
			ICollection coll = ht.Keys;
			EdsEditorPrj.Module[] modules = new EdsEditorPrj.Module[coll.Count];
			int i = 0;
			foreach(EdsEditorPrj.Module module in coll) modules[i++] = module;
			return modules;
		}

		// find a rack item or module item
		// returns the object (RackItem or ModuleItem) if found
		private IItem Find(ElectronicKey key) {
			foreach(TreeListViewItem item in Items) {
				if(!(item is RackItem)) continue;
				RackItem ri = (RackItem)item;
				if(ri.Rack.EdsInfo.Key == key)
					return ri;
				foreach(ModuleItem mi in ri.Items)
					if(mi.Module.EdsInfo.Key == key)
						return mi;
			}
			return null;
		}

		public void SelectEds(ElectronicKey key) {
			// If the single focused selection already shows this key, selecting again is skipped.
			if(FocusedItem != null && SelectedItems.Count == 1 && SelectedItems[0] == FocusedItem) {
				if(FocusedItem is RackItem && ((RackItem)FocusedItem).Rack.EdsInfo.Key == key) return;
				if(FocusedItem is ModuleItem && ((ModuleItem)FocusedItem).Module.EdsInfo.Key == key) return;
			}
			TreeListViewItem item = Find(key) as TreeListViewItem;
			if(item != null) SingleSelect(item.Index);
		}

		public void SetEdsModified(DnEds eds, bool modified) {
			// Without a matching rack or module item the call does nothing.
			IItem ei = Find(new ElectronicKey(eds));
			if(ei == null) return;
			ei.EdsItem.Modified = modified;
		}

		/// <summary>
		/// A modified entry is drawn in bold with a trailing star, so "Rack A" becomes "Rack A*".
		/// </summary>
		protected override string GetItemText(TreeListViewItem item, int column, out Font font) {
			string text = base.GetItemText(item, column, out font);
			if(item is IItem && ((IItem)item).Modified) {
				font = new Font(font, FontStyle.Bold);
				text += "*";
			}
			return text;
		}

		protected override void OnMouseDown(MouseEventArgs e) {
			rDown = e.Button == MouseButtons.Right;
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);
			bool r = rDown;
			rDown = false;
			// Only a release that follows a right-button press opens the menu.
			if(e.Button != MouseButtons.Right || !r) return;
			TreeListViewItem focused = (TreeListViewItem)FocusedItem;
			SelectedTreeListViewItemCollection items = SelectedItems;
			ContextMenuStrip menu = new ContextMenuStrip();
			// The menu entries depend on the focused item: a new module for the all-modules group,
			// racks and modules; a new linear EDS for the linear group and its entries; show
			// source only for one selected rack, module or linear entry.
			if(focused == allModulesItem || focused is RackItem || focused is ModuleItem) { // allow adding module only
				ToolStripMenuItem item = new ToolStripMenuItem(RM.GetString("menu.newModule"), imageList1.Images[0]);
				item.Click += new EventHandler(newModule_Click);
				menu.Items.Add(item);
			}
			if(focused == linearEdsItem || focused is LinearItem) { // allow adding linear
				ToolStripMenuItem item = new ToolStripMenuItem(RM.GetString("menu.newLinearEDS"));
				item.Click += new EventHandler(newLinear_Click);
				menu.Items.Add(item);
			}
			if(focused != null && focused.Selected
				&& items.Count == 1 && items[0] == focused
				&& (focused is RackItem || focused is ModuleItem || focused is LinearItem)
				) {
				ToolStripMenuItem item = new ToolStripMenuItem(RM.GetString("menu.showSource"));
				item.Click += new EventHandler(showSource_Click);
				menu.Items.Add(item);
			}
			// An empty menu is not shown.
			if(menu.Items.Count > 0) menu.Show(PointToScreen(new Point(e.X, e.Y)));
		}
		private void newModule_Click(object sender, EventArgs e) {
			AddModule();
		}
		private void newLinear_Click(object sender, EventArgs e) {
			AddLinear();
		}

		// returns the rack target for module,
		// or returns null if no valid rack target
		// valid target is a single selected rack item
		// or a single selected module item in a rack
		private RackItem GetAddModuleRack() {
			if(SelectedItems.Count < 1 || SelectedItems[0] != FocusedItem)
				return null; // no target
			TreeListViewItem target = SelectedItems[0];
			if(target is RackItem) return (RackItem)target;
			if(target.Parent is RackItem) return (RackItem)target.Parent;
			return null; // no-op
		}

		/// <summary>
		/// Lets callers enable a new-module command only when a rack target exists.
		/// </summary>
		public bool AddModuleValid() {
			return (GetAddModuleRack() != null);
		}

		private void AddModule() {
			RackItem rackItem = GetAddModuleRack();
			if(rackItem == null) return; // no-op

			// The new module is initialized from the rack's EDS when that EDS loads; otherwise it
			// keeps its default data.
			EdsEditorPrj.Module edsModule = edsEditorPrj.CreateModule();
			DnEds edsInst = edsModule.Eds;
			DnEds edsRack = rackItem.EdsItem.EdsInfo.LoadEds();
			if(edsRack != null) edsInst.InitModuleData(edsRack);
			// A collapsed rack gets no child now, because its children are loaded from the project
			// when it expands.
			if(rackItem.IsExpanded) {
				ModuleItem newModule = new ModuleItem(edsModule);
				rackItem.Items.Add(newModule);
				SingleSelect(newModule.Index);
			}
			this.allModulesItem.Items.Add(new ModuleItem(edsModule));
			RaiseShowEds(edsModule, false);
		}
		private void AddRack() {
			EdsEditorPrj.Rack edsRack = edsEditorPrj.CreateRack();
			DnEds edsInst = edsRack.Eds;
			// Vendor defaults are set only when the project's vendor ID is found in the vendor
			// list.
			if(VendorIDs.Instance.GetVendor((int)edsEditorPrj.VendorID, out VendorID v))
				edsInst.InitRackData(v.ID, v.Name);
			RackItem rackItem = new RackItem(edsEditorPrj, edsRack);
			// Inserting at the index of the all-modules entry keeps every rack above that group.
			this.Items.MyInsert(Items.GetIndexOf(allModulesItem), rackItem);
			SingleSelect(rackItem.Index);
			RaiseShowEds(edsRack, false);
		}
		private void AddLinear() {
			EdsEditorPrj.Linear edsLinear = edsEditorPrj.CreateLinear();
			DnEds edsInst = edsLinear.Eds;
			if(VendorIDs.Instance.GetVendor((int)edsEditorPrj.VendorID, out VendorID v))
				edsInst.InitLinearData(v.ID, v.Name);
			LinearItem linearItem = new LinearItem(edsLinear);
			this.linearEdsItem.Items.Add(linearItem);
			this.linearEdsItem.Expand();
			SingleSelect(linearItem.Index);
			RaiseShowEds(edsLinear, false);
		}

		private void Delete() {
			// Each selected entry is deleted from the project first, then every tree item that
			// shows it is removed.
			foreach(TreeListViewItem item in SelectedItems) {
				if(item is RackItem) {
					RackItem rackItem = (RackItem)item;
					edsEditorPrj.Delete(rackItem.Rack);
					RemoveRackItem(rackItem.Rack);
				} else if(item is ModuleItem) {
					ModuleItem moduleItem = (ModuleItem)item;
					edsEditorPrj.Delete(moduleItem.Module);
					RemoveModuleItem(moduleItem.Module);
				} else if(item is LinearItem) {
					LinearItem linearItem = (LinearItem)item;
					edsEditorPrj.Delete(linearItem.Linear);
					RemoveLinearItem(linearItem.Linear);
				} else {
					System.Diagnostics.Debug.Assert(false);
				}
			}
		}
		private void RemoveModuleItem(EdsEditorPrj.Module module) {
			// Matches are gathered first and removed afterwards, because removing items while
			// walking a collection would change it during the loop; the same pattern is used in
			// the two methods below.
			ArrayList deletes = new ArrayList();

			foreach(TreeListViewItem item in this.Items) {
				if(item is RackItem) {
					foreach(TreeListViewItem sm in item.Items)
						if(sm is ModuleItem && ((ModuleItem)sm).Module == module)
							deletes.Add(sm);
				}
			}
			// A module can appear both under a rack and in the all-modules group, so both places
			// are searched.
			foreach(TreeListViewItem item in allModulesItem.Items)
				if(item is ModuleItem && ((ModuleItem)item).Module == module)
					deletes.Add(item);

			foreach(TreeListViewItem item in deletes) item.Remove();
		}
		private void RemoveRackItem(EdsEditorPrj.Rack rack) {
			ArrayList deletes = new ArrayList();

			foreach(TreeListViewItem item in this.Items)
				if(item is RackItem && ((RackItem)item).Rack == rack)
					deletes.Add(item);

			foreach(TreeListViewItem item in deletes) item.Remove();
		}
		private void RemoveLinearItem(EdsEditorPrj.Linear linear) {
			ArrayList deletes = new ArrayList();

			foreach(TreeListViewItem item in linearEdsItem.Items)
				if(item is LinearItem && ((LinearItem)item).Linear == linear)
					deletes.Add(item);

			foreach(TreeListViewItem item in deletes) item.Remove();
		}

		internal void toolBar2_ButtonClick(object sender, ToolBarButtonClickEventArgs e) {
			// The button's image index decides the action; indexes that match none of these cases
			// are ignored.
			switch((EdsWindow.Icon)e.Button.ImageIndex){
				case EdsWindow.Icon.Delete:
					Delete();
					break;
				case EdsWindow.Icon.NewModule:
					AddModule();
					break;
				case EdsWindow.Icon.NewRack:
					AddRack();
					break;
				case EdsWindow.Icon.NewLinear:
					AddLinear();
					break;
			}
		}

		/// <summary>
		/// Removes from the last item back, so each item's own Remove override runs and unhooks its
		/// handlers and the remaining indexes stay valid.
		/// </summary>
		private void Closing() {
			while(Items.Count > 0) this.Items[Items.Count - 1].Remove();
		}

		private void Application_Idle(object sender, EventArgs e) {
			if(!Visible) return;
			if(!Focused) return;
			if(!updateProperties) return;
			updateProperties = false;
		}

		protected override void OnSelectedIndexChanged (EventArgs e) {
			// Only selection changes made while this control has focus raise ShowEds, so a call to
			// SelectEds while another control has focus does not send an event back.
			if (ContainsFocus) ShowSelectedEds ();
			base.OnSelectedIndexChanged (e);
		}

		protected override void OnGotFocus (EventArgs e) {
			base.OnGotFocus (e);
		}

		private void ShowSelectedEds () {
			SelectedTreeListViewItemCollection items = SelectedItems;
			// Needs exactly one selected item that is also the focused one.
			if (items.Count != 1 || items [0] != FocusedItem) return;
			if (FocusedItem is IItem) RaiseShowEds(((IItem)FocusedItem).EdsItem, false);
		}

		private void showSource_Click(object sender, EventArgs e) {
			TreeListViewItem focused = (TreeListViewItem)FocusedItem;
			SelectedTreeListViewItemCollection items = SelectedItems;
			// Checks the selection again, since it can change between opening the menu and
			// clicking the entry.
			if(focused == null || !focused.Selected || items.Count != 1 || items[0] != focused) return;
			EdsEditorPrj.EdsItem eds;
			if(focused is RackItem) eds = ((RackItem)focused).EdsItem;
			else if(focused is ModuleItem) eds = ((ModuleItem)focused).EdsItem;
			else if(focused is LinearItem) eds = ((LinearItem)focused).EdsItem; else return;
			RaiseShowEds(eds, true);
		}

		/// <summary>
		/// Shared by the rack, module and linear items so lookups, the modified marker and ShowEds
		/// can treat them alike.
		/// </summary>
		public interface IItem {
			EdsEditorPrj.EdsItem EdsItem { get; }
			bool Modified { get; }
		}
		private class RackItem : TreeListViewItem, IItem {
			private EdsEditorPrj.Rack rack;
			public EdsEditorPrj.Rack Rack { get { return rack; } }
			private EdsEditorPrj prj;
			public RackItem(EdsEditorPrj prj, EdsEditorPrj.Rack rack) {
				this.prj = prj;
				this.rack = rack;
				Rack.Eds.DeviceSection.Modified += new DeviceSection.ModifiedDelegate(DeviceSection_Modified);
				UpdateItemText();
			}
			/// <summary>
			/// Always draws the expand box, because the children exist only while the rack is
			/// expanded.
			/// </summary>
			public override bool DrawPlus { get { return true; } }
			private void DeviceSection_Modified(object sender, DeviceSection.ModifiedArgs args) {
				// Only product-name changes alter the shown text.
				if(args.Modified != DeviceSection.ModifiedArgs.ModifiedEle.ProdName) return;
				UpdateItemText();
			}
			private void UpdateItemText() {
				this.Text = rack.Eds.DeviceSection.ProdName;
			}
			public override void OnBeforeExpand(TreeListViewCancelEventArgs e) {
				// Rebuilds the children from the project on each expand, so they reflect current
				// module assignments.
				foreach(EdsEditorPrj.Module module in prj.GetModules(rack)) Items.Add(new ModuleItem(module));
				base.OnBeforeExpand(e);
			}
			public override void OnAfterCollapse(TreeListViewEventArgs e) {
				base.OnAfterCollapse(e);
				// Dropping the children on collapse pairs with the rebuild on expand.
				Items.Clear();
			}
			public override void Remove() {
				while(Items.Count > 0) Items[Items.Count - 1].Remove();
				Rack.Eds.DeviceSection.Modified -= new DeviceSection.ModifiedDelegate(DeviceSection_Modified);
				base.Remove();
			}
			public EdsEditorPrj.EdsItem EdsItem { get { return Rack; } }
			public bool Modified { get { return Rack.Modified; } }
		}
		private class ModuleItem : TreeListViewItem, IItem {
			private EdsEditorPrj.Module module;
			public EdsEditorPrj.Module Module { get { return module; } }
			public ModuleItem(EdsEditorPrj.Module module) {
				this.module = module;
				// Each module item hooks its own rack entries so it can leave its parent rack when
				// their key fields change.
				module.Eds.DeviceSection.Modified += new DeviceSection.ModifiedDelegate(DeviceSection_Modified);
				module.Eds.ModularSection.Racks.Inserted += new CollectionWithEvents.CollectionChange(Racks_Inserted);
				module.Eds.ModularSection.Racks.Removed += new CollectionWithEvents.CollectionChange(Racks_Removed);
				foreach(RackFields rackFields in module.Eds.ModularSection.Racks) AttachRacksFields(rackFields);
				UpdateItemText();
			}
			private void DeviceSection_Modified(object sender, DeviceSection.ModifiedArgs args) {
				if(args.Modified != DeviceSection.ModifiedArgs.ModifiedEle.ProdName) return;
				UpdateItemText();
			}
			private void UpdateItemText() {
				this.Text = module.Eds.DeviceSection.ProdName;
			}
			private void Racks_Inserted(int index, object value) {
				AttachRacksFields((RackFields)value);
			}
			private void Racks_Removed(int index, object value) {
				DetachRacksFields((RackFields)value);
			}
			private void AttachRacksFields(RackFields rackFields) {
				rackFields.Modified += new RackFields.ModifiedDelegate(rackFields_Modified);
			}
			private void DetachRacksFields(RackFields rackFields) {
				rackFields.Modified -= new RackFields.ModifiedDelegate(rackFields_Modified);
			}
			private void rackFields_Modified(object sender, RackFields.ModifiedArgs args) {
				// Only fields that form the electronic key can change which rack the module
				// matches.
				switch(args.Modified) {
						case RackFields.ModifiedArgs.ModifiedEle.ProductCode:
					case RackFields.ModifiedArgs.ModifiedEle.ProductType:
						case RackFields.ModifiedArgs.ModifiedEle.MajorRev:
						case RackFields.ModifiedArgs.ModifiedEle.MinorRev:
							case RackFields.ModifiedArgs.ModifiedEle.VendorID:
					RemoveModuleIfInvalid();
					break;
				}
			}
			/// <summary>
			/// Keeps a module under its parent rack only while some rack entry of the module has
			/// the same key as the rack; for example, once the only entry's product code is changed
			/// away from the rack's, none matches and the item removes itself.
			/// </summary>
			public void RemoveModuleIfInvalid() {
				RackItem ri = Parent as RackItem;
				// Items in the all-modules group have no rack parent and are never removed here.
				if(ri == null) return;
				bool found = false;
				foreach(RackFields rackFields in module.Eds.ModularSection.Racks) {
					if(ri.EdsItem.EdsInfo.Key == new ElectronicKey(rackFields.VendorID, rackFields.ProdType, rackFields.ProdCode, rackFields.MajorRev, rackFields.MinorRev)) {
						found = true;
						break;
					}
				}
				if(!found) Remove();
			}
			public EdsEditorPrj.EdsItem EdsItem { get { return Module; } }
			public bool Modified { get { return Module.Modified; } }
			public override void Remove() {
				// Unhooks everything the constructor hooked, including handlers on rack entries
				// added since, so the item no longer reacts to the module's EDS.
				module.Eds.DeviceSection.Modified -= new DeviceSection.ModifiedDelegate(DeviceSection_Modified);
				foreach(RackFields rackFields in module.Eds.ModularSection.Racks) DetachRacksFields(rackFields);
				module.Eds.ModularSection.Racks.Inserted -= new CollectionWithEvents.CollectionChange(Racks_Inserted);
				module.Eds.ModularSection.Racks.Removed -= new CollectionWithEvents.CollectionChange(Racks_Removed);
				base.Remove();
			}
		}
		private class LinearItem : TreeListViewItem, IItem {
			private EdsEditorPrj.Linear linear;
			public EdsEditorPrj.Linear Linear { get { return linear; } }
			public LinearItem(EdsEditorPrj.Linear linear) {
				this.linear = linear;
				// Only the product name is tracked, because linear entries have no rack to match.
				linear.Eds.DeviceSection.Modified += new DeviceSection.ModifiedDelegate(DeviceSection_Modified);
				UpdateItemText();
			}
			private void UpdateItemText() {
				this.Text = linear.Eds.DeviceSection.ProdName;
			}
			private void DeviceSection_Modified(object sender, DeviceSection.ModifiedArgs args) {
				if(args.Modified != DeviceSection.ModifiedArgs.ModifiedEle.ProdName) return;
				UpdateItemText();
			}
			public EdsEditorPrj.EdsItem EdsItem { get { return linear; } }
			public bool Modified { get { return Linear.Modified; } }
		}
	}
}
