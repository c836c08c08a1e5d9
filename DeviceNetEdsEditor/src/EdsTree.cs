/*
 * Shows one DeviceNet EDS model as a tree-list control and lets the user edit it. Init loads the
 * model for a project item, builds folder and leaf nodes from its sections, and then restores the
 * previous selection path by matching node text. Keys and mouse clicks go to a nested controller,
 * which turns Delete, Insert, Ctrl+C/V and context-menu picks into InsertItem, DeleteSelected,
 * EditCopy or EditPaste. New parameters, assemblies, racks, groups and connections are wrapped in
 * small ICommand objects and run through the shared command processor. When the selection changes,
 * a flag is set, and the property editor is refreshed on the next Application.Idle while the
 * control is visible.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Eds;
using Eds.DeviceNet;
using Eds.DeviceNet.Reader;
using Command;

namespace DeviceNetEdsEditor
{
	internal class EdsTree : TreeListView
	{
		public ArrayList ParamArray = new ArrayList();

		/// <summary>
		/// Each value is cast to int and used as an index into imageList1.Images when context-menu
		/// entries are built, so the order here must match the order of the images in the resource
		/// image strip.
		/// </summary>
		public enum Icon
		{
			FolderClosed,	// 0
			FolderOpen,		// 1
			Param,			// 2
			ParamRef,		// 3
			Assem,			// 4
			AssemRef,		// 5
			New,			// 6
			Delete,			// 7
			Group,			// 8
			Rack,			// 9
			Parameter,		// 10
			ProxyParam,		// 11
			ProxiedParam,	// 12
			Assembly,		// 13
			ProxyAssem,		// 14
			ProxiedAssem,	// 15
			Member,			// 16
			Output,			// 17
			Input,			// 18
			IoInfo,			// 19
		}

		#region Designer
		private System.Windows.Forms.ImageList imageList1;
		private System.ComponentModel.IContainer components;
		private HelpProvider helpProvider1;

		#endregion
		#region Properties
		/// <summary>
		/// The project and item last passed to Init; they let a repeated Init call with the same
		/// pair return without rebuilding the tree.
		/// </summary>
		private EdsEditorPrj		edsEditorPrj;
		/// <summary>
		/// The model currently shown, or null when no item is loaded; Init replaces it, and every
		/// Add command writes into it through the Eds property.
		/// </summary>
		private DnEds				eds;
		private EdsEditorPrj.EdsItem		edsItem;
		/// <summary>
		/// Created in the constructor before InitializeComponent; key and mouse overrides below
		/// hand their input to it.
		/// </summary>
		private EdsTreeController	controller;
		public DnEds Eds 
		{
			get
			{
				return eds;
			}
		}
		public EdsEditorPrj EditorPrj
		{
			get
			{
				return edsEditorPrj;
			}
		}
		public EdsEditorPrj.EdsItem EdsItem
		{
			get
			{
				return edsItem;
			}
		}

		/// <summary>
		/// Passed to every node built in Init and used by every Do* helper, so all structural edits
		/// from this control go through the same processor.
		/// </summary>
		private Command.ICommandProcessor	cp;
		private Command.ICommandProcessor	CP
		{
			get
			{
				return cp;
			}
		}
		#endregion
		#region Public Stuff
		/// <summary>
		/// Set by Init from Pool.IsLinear. When true, parameters and assemblies sit at top level
		/// without proxy folders. EditCopy also passes it to ParamNode.Save.
		/// </summary>
		private bool	linear;

		public bool	Linear
		{
			get
			{
				return linear;
			}
		}
		/// <summary>
		/// Rebuilds the whole tree for a new project item and keeps the user's place where it can.
		/// The old model's handler is detached, the selected path is recorded, every node is
		/// removed, the new model is loaded and its sections become nodes, and the recorded path is
		/// then matched level by level against the new nodes.
		/// </summary>
		public void Init(EdsEditorPrj edsEditorPrj, EdsEditorPrj.EdsItem edsItem)
		{
			if (this.edsEditorPrj == edsEditorPrj && this.edsItem == edsItem)
				return;

			// The handler must come off the old model before eds is replaced; otherwise that model
			// would keep calling DeviceSection_Modified, which reads the new eds field.
			if (eds != null)
				eds.DeviceSection.Modified -= new DeviceSection.ModifiedDelegate(DeviceSection_Modified);

			this.edsEditorPrj = edsEditorPrj;
			this.edsItem = edsItem;
			eds = null;
			Columns[0].Text = string.Empty;

			using (UpdateLock)
			{
				// save original position
				ArrayList position = new ArrayList();
				// Only a single selection is remembered. Inserting each parent at index 0 leaves
				// position[0] as the top-level node and the last entry as the selected node
				// itself.
				Item item = SelectedItems != null && SelectedItems.Count == 1 ? (Item)SelectedItems[0] : null;
				while (item != null)
				{
					position.Insert(0, item);
					item = (Item)item.Parent;
				}

				// Runs only after the path is recorded. Later, only the Text of the recorded items
				// is read, so it does not matter that they are no longer in the tree.
				Closing();

				// A null edsItem leaves eds null, so the tree stays empty with a blank header.
				eds = edsItem != null ? edsItem.EdsInfo.LoadEds() : null;

				if (eds != null)
				{
					Columns[0].Text = eds.DeviceSection.ProdName;
					eds.DeviceSection.Modified += new DeviceSection.ModifiedDelegate(DeviceSection_Modified);

					Items.Add(new Items.FileItem(cp, "File", eds.FileSection));
					Items.Add(new Items.DeviceItem(cp, eds.DeviceSection));

					if (eds.ParamClass != null)
						Items.Add(new Items.ParamClassItem(cp, eds.ParamClass));

					// There are three layouts: linear models get no device-structure node, rack
					// models get a Modular node, and all others get a racks folder.
					if (Pool.IsLinear(eds))
						linear = true;
					else
					{
						linear = false;
						if (Pool.IsRack(eds))
							Items.Add(new Items.ModularItem(cp, "Modular", eds.ModularSection, eds.ParamsSection));
						else
							Items.Add(new Items.RacksFolder(cp, eds, edsEditorPrj));
					}

					// All six folders are built in every case, but the proxy and proxied ones are
					// added to the tree only in the non-linear branches below.
					Item assemNodes			= new Items.AssemFolderItem(cp, eds.AssemblySection.AssemNodes);
					Item proxyAssemNodes	= new Items.ProxyAssemFolderItem(cp, eds.AssemblySection.ProxyAssemNodes);
					Item proxiedAssemNodes	= new Items.ProxiedAssemFolderItem(cp, eds.AssemblySection.ProxiedAssemNodes);
					Item paramNodes			= new Items.ParamFolderItem(cp, eds.ParamsSection.ParamNodes, eds, linear);
					Item proxyParamNodes	= new Items.ProxyParamFolderItem(cp, eds.ParamsSection.ProxyParamNodes, eds);
					Item proxiedParamNodes	= new Items.ProxiedParamFolderItem(cp, eds.ParamsSection.ProxiedParamNodes, eds);

					// Linear models show plain parameters directly at top level. Other models
					// group plain, proxy and proxied parameters under one ParamFolder.
					if (linear)
					{
						Items.Add(paramNodes);
					}
					else
					{
						Item paramFolder = new Items.ParamFolder(cp, eds);
						Items.Add(paramFolder);
						paramFolder.Items.Add(paramNodes);
						paramFolder.Items.Add(proxyParamNodes);
						paramFolder.Items.Add(proxiedParamNodes);
					}

					Items.Add(new Items.GroupsFolder(cp, eds));

					if (linear)
					{
						Items.Add(assemNodes);
					}
					else
					{
						Item assemFolder = new Items.AssemFolder(cp, eds);
						Items.Add(assemFolder);
						assemFolder.Items.Add(assemNodes);
						assemFolder.Items.Add(proxyAssemNodes);
						assemFolder.Items.Add(proxiedAssemNodes);
					}

					// Adds the I/O info folder only when the model has that section; AddIoInfoCmd
					// calls the same method after creating the section.
					DisplayIoInfo();

					// Add unknown sections and items 
					if (eds.UnknownSections.Count > 0)
						Items.Add(new Items.UnknownSectionFolderItem(cp, eds.UnknownSections));

					// now restore the original position
					TreeListViewItemCollection items = Items;
					Item match = null;
					// Walks the recorded path one level at a time. Ancestors are expanded, but the
					// last level is not. If a level finds no match, items and match stay as they
					// were, and the next recorded level is searched in that same collection.
					for (int i = 0; i < position.Count; i++)
					{
						if (items == null)
							break;
						int itemKount = items.Count;
						// Comparison uses only the text before the first dash, so "Param3 - Gain"
						// and "Param3 - Speed" both reduce to "Param3 " and count as the same node
						// after a rename of the part after the dash.
						string signPosition = GetSignificantName(((Item)position[i]).Text);
						for (int j = 0; j < itemKount; j++)
						{
							if (GetSignificantName(items[j].Text) == signPosition)
							{
								match = (Item)items[j];
								if (i < position.Count - 1)
									match.Expand();
								items = match.Items;
								break;
							}
						}
					}
					// match is the last node found on the path, which may be an ancestor of the
					// old selection if deeper levels no longer exist.
					if (match != null)
						match.Selected = true;
				}
			}
		}
		private void DisplayIoInfo()
		{
			if (eds.IoInfoSection != null)
				Items.Add(new Items.IoInfoFolder(cp, eds));
		}
		/// <summary>
		/// Returns the text up to, but not including, the first '-'. Text with no dash, including
		/// an empty string, comes back whole. For example, "Assem5-Out" becomes "Assem5".
		/// </summary>
		private static string GetSignificantName(string itemText)
		{
			int k = itemText.IndexOf('-');
			return k == -1 ? itemText : itemText.Substring(0,k);
		}
		#endregion
		#region Constructor/Destructor
		/// <summary>
		/// cp is stored first so the controller and later Init calls can use it. The Idle
		/// subscription drives the deferred property-editor refresh in UpdateProperties.
		/// </summary>
		public EdsTree(ICommandProcessor cp)
		{
			this.cp = cp;
			controller = new EdsTreeController(this);
			InitializeComponent();
            SmallImageList = imageList1;
            this.BorderStyle = BorderStyle.None;
            this.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            ColumnHeader column = new ColumnHeader();
            column.Text = RM.GetString("deviceNetEds");
            column.Width = 300;
            Columns.Add(column);
			Application.Idle += new EventHandler(Application_Idle);
		}

		private bool	disposed		= false;
		private bool	updateProperties= false;

		/// <summary>
		/// The disposed flag makes repeated Dispose calls do nothing. Closing removes all nodes,
		/// and Item.Remove clears each node's children recursively.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposed)
				return;
			disposed = true;
			if(disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				Closing();
			}
			base.Dispose(disposing);
		}
		#endregion
		#region Events
		/// <summary>
		/// Removes the last node until none are left, so indexes never shift during removal.
		/// </summary>
		private void Closing()
		{
			while (Items.Count > 0)
				Items[Items.Count - 1].Remove();
		}
		/// <summary>
		/// Only a product-name change affects this control; it keeps the column header equal to
		/// ProdName.
		/// </summary>
		private void DeviceSection_Modified(object sender, DeviceSection.ModifiedArgs args)
		{
			if (args.Modified == DeviceSection.ModifiedArgs.ModifiedEle.ProdName)
			{
				Columns[0].Text = eds.DeviceSection.ProdName;
			}
		}
		#endregion
		#region Implementation
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(EdsTree));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // helpProvider1
            // 
            this.helpProvider1.HelpNamespace = ApplicationSettings.App.Help;
            this.helpProvider1.SetHelpKeyword(this, "edseditorwindow.html");
            this.helpProvider1.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.Topic);
            this.helpProvider1.SetShowHelp(this, true);
        }
		/// <summary>
		/// Only sets the flag; the real refresh waits for the next idle pass, so a burst of
		/// selection changes leads to one property-editor update.
		/// </summary>
		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			updateProperties = true;
			base.OnSelectedIndexChanged (e);
		}
		/// <summary>
		/// Lets other code ask for a refresh through the same idle path instead of pushing
		/// properties directly.
		/// </summary>
		public void UpdatePropertyEditor()
		{
			updateProperties = true;
		}
		/// <summary>
		/// Collects the property bag of every selected node that implements IHaveProperties and
		/// hands them to the shared property editor together. The flag is cleared first, so an
		/// empty selection uses up the request. If no selected node has properties, the editor is
		/// cleared only for a single selection; with several such nodes selected, it keeps whatever
		/// it showed before.
		/// </summary>
		private void UpdateProperties()
		{
			if (! updateProperties)
				return;
			updateProperties = false;
			if (SelectedItems.Count < 1)
				return;
			ArrayList a = new ArrayList();
			foreach (TreeListViewItem item in SelectedItems)
			{
				ControlsBase.PropertyBag	p = null;
				if (item is ControlsBase.IHaveProperties)
					p = ((ControlsBase.IHaveProperties)item).Property;
				if (p != null)
					a.Add(p);
			}
			if (a.Count > 0)
				ControlsBase.CommonWindows.Instance.PropertyEditor.SelectProperties((ControlsBase.CanPropertyBag[])a.ToArray(typeof(ControlsBase.CanPropertyBag)));
			else
				if (SelectedItems.Count == 1)
					ControlsBase.CommonWindows.Instance.PropertyEditor.SelectProperties((ControlsBase.CanPropertyBag[])null);
		}
		private void Application_Idle(object sender, EventArgs e)
		{
			// While hidden, the flag stays set, so the pending refresh runs on the first idle pass
			// after the control becomes visible.
			if (! Visible)
				return;
			UpdateProperties();
		}
		/// <summary>
		/// Each removable node deletes itself from eds; folders and other non-removable nodes in
		/// the selection are skipped, so a mixed selection deletes only the removable part.
		/// </summary>
		private void DeleteSelected()
		{
			foreach (Item item in SelectedItems)
			{
				if (item is IRemoveable)
					((IRemoveable)item).DoDelete(eds, item);
				// else it's a Folder, and can't be removed
			}
		}
		/// <summary>
		/// The controller returns false for keys it has handled. In that case the base handler is
		/// skipped and false is returned, so Delete, Insert and the Ctrl shortcuts get no default
		/// tree handling.
		/// </summary>
		protected override bool KeyPressed(Keys key)
		{
			if (! controller.KeyPressed(key))
				return false;
			return base.KeyPressed (key);
		}
		/// <summary>
		/// The controller records which button went down before the base control handles the press.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			controller.OnMouseDown(e);
			base.OnMouseDown (e);
		}
		/// <summary>
		/// The base handler runs first on release, so the controller sees focus and selection as
		/// the click left them before it decides on a context menu.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
			controller.OnMouseUp(e);
		}
		#endregion
		#region Specialization
		#region Modification
		public event EventHandler Modified;
		private void RaiseModified()
		{
			Modified?.Invoke(this, new EventArgs());
		}
		#endregion
		#region Commands
		/// <summary>
		/// Maps a toolbar or menu action to an edit. New nodes get their numbers from the matching
		/// Eds.Next* value, and the wrapping command is run through cp. Focus then moves to the
		/// property editor in every case, even for Delete or when nothing is added.
		/// </summary>
		public void		InsertItem(EdsWindow.Icon which)
		{
			switch (which)
			{
				case EdsWindow.Icon.Delete:
					DeleteSelected();
					break;
				case EdsWindow.Icon.NewRack:
					DoAddRack(new RackFields(Eds.NextRack));
					break;
				case EdsWindow.Icon.Group:
					DoAddGroup(new GroupEntry(Eds.NextGroup));
					break;
				case EdsWindow.Icon.Param:
					DoAddParam(new ParamNode(Eds.NextParam));
					break;
				case EdsWindow.Icon.ProxyParam:
					DoAddParam(new ProxyParamNode(Eds.NextProxyParam));
					break;
				case EdsWindow.Icon.ProxiedParam:
					DoAddParam(new ProxiedParamNode(Eds.NextProxiedParam));
					break;
				case EdsWindow.Icon.Assem:
					DoAddAssem(new AssemNode(Eds.NextAssem));
					break;
				case EdsWindow.Icon.ProxyAssem:
					DoAddAssem(new ProxyAssemNode(Eds.NextProxyAssem));
					break;
				case EdsWindow.Icon.ProxiedAssem:
					DoAddAssem(new ProxiedAssemNode(Eds.NextProxiedAssem));
					break;
				case EdsWindow.Icon.IoInfo:
					DoAddIoInfo();
					break;
				case EdsWindow.Icon.Input:
					DoAddInput();
					break;
				case EdsWindow.Icon.Output:
					DoAddOutput();
					break;
				case EdsWindow.Icon.AssemMember:
					DoAddMember();
					break;
				case EdsWindow.Icon.Up:
					DoMoveMembers(DeviceNetEdsEditor.Items.AssemItem.Direction.Up);
					break;
				case EdsWindow.Icon.Down:
					DoMoveMembers(DeviceNetEdsEditor.Items.AssemItem.Direction.Down);
					break;
			}
			ControlsBase.CommonWindows.Instance.PropertyEditor.Focus();
		}
		public void		EditCut()
		{
		}
		/// <summary>
		/// Writes the selection as EDS text: a Params section with every selected parameter, then
		/// an Assembly section with every selected assembly. Both section headers are written even
		/// when nothing of that kind is selected. Because the text uses EDS syntax, EditPaste can
		/// parse it back with the file reader. The true argument keeps the clipboard data after the
		/// application exits.
		/// </summary>
		public void		EditCopy()
		{
			EdsFormatter	formatter = new EdsFormatter();
			formatter.Section("Params", string.Empty);
			foreach (TreeListViewItem item in SelectedItems)
			{
				if (item is Items.ParamItem)
					((Items.ParamItem)item).Param.Save(formatter, Linear);
				else if (item is Items.ProxyParamItem)
					((Items.ProxyParamItem)item).Param.Save(formatter);
				else if (item is Items.ProxiedParamItem)
					((ParamNode)((Items.ProxiedParamItem)item).Param).Save(formatter, Linear);
			}
			formatter.Section("Assembly", string.Empty);
			foreach (TreeListViewItem item in SelectedItems)
			{
				if (item is Items.AssemItem)
					((Items.AssemItem)item).AssemNode.Save(formatter);
				else if (item is Items.ProxyAssemItem)
					((Items.ProxyAssemItem)item).AssemNode.Save(formatter);
				else if (item is Items.ProxiedAssemItem)
					((AssemNode)((Items.ProxiedAssemItem)item).AssemNode).Save(formatter);
			}
			Clipboard.SetDataObject(formatter.ToString(), true);
		}
		/// <summary>
		/// Parses clipboard text with the same lexer, parser and AST conversion used for EDS files,
		/// into a temporary model, then appends its parameters and assemblies to the live model.
		/// Pasted nodes keep the numbers they had in the text. They are added straight to the
		/// collections, not through cp. Any exception ends the paste silently, but nodes appended
		/// before the failure stay.
		/// </summary>
		public void		EditPaste()
		{
			try
			{
				IDataObject d = Clipboard.GetDataObject();
				if (!d.GetDataPresent(DataFormats.Text))
					return;
				string source = (string)d.GetData(DataFormats.Text);
                ControlsBase.IMessageWindow mw = ControlsBase.CommonWindows.Instance.MessageWindow;
                // Used as the file name in every lexer, parser and converter message, so parse
                // problems are reported against "Clipboard".
                string name = "Clipboard";

				antlr.TokenStreamSelector selector = new antlr.TokenStreamSelector();
				MyAST ast;

				StringReader reader = new StringReader(source);
				EdsReaderLexer lexer = new EdsReaderLexer(reader);
				lexer.setTabSize(1);
				// The field lexer shares the main lexer's input state, so both read from the same
				// position in the text; the selector switches the parser between them.
				FieldLexer fieldLexer = new FieldLexer(lexer.getInputState());
				fieldLexer.setTabSize(1);

				selector.addInputStream(lexer, "EdsReaderLexer");
				selector.addInputStream(fieldLexer, "FieldLexer");
				// Parsing starts in the main lexer; the grammar switches to the field lexer
				// through the selector that the parser is given.
				selector.select(lexer);		// start with main
				lexer.fileName = name;
                lexer.MessageWindow = mw;
				fieldLexer.fileName = name;
                fieldLexer.MessageWindow = mw;

				// Create the parser
				using (EdsParser parser = new EdsParser(selector))
				{
					parser.selector = selector;
					parser.fileName = name;
					parser.MessageWindow = mw;
					parser.file();
					ast = (MyAST)parser.getAST();
				}

				// A missing tree is turned into an exception so the empty catch below ends the
				// paste before anything is added.
				if (ast == null)
					throw new NullReferenceException();

				DnEds	tempeds = new DnEds(ast);

				// Parser and normalize tree to our data structures
				AstToEds a2e = new AstToEds();
				a2e.fileName = name;
                a2e.MessageWindow = mw;
				a2e.eds_file(ast, tempeds);
				FixAstToEds	fix = new FixAstToEds(tempeds);
				// Links enumerated values to their parameters in the temporary model before its
				// nodes are moved into the live one.
				fix.MatchParamEnum();

				foreach (ParamNode item in tempeds.ParamsSection.ParamNodes)
					eds.ParamsSection.ParamNodes.Add(item);
				foreach (ProxyParamNode item in tempeds.ParamsSection.ProxyParamNodes)
					eds.ParamsSection.ProxyParamNodes.Add(item);
				foreach (ProxiedParamNode item in tempeds.ParamsSection.ProxiedParamNodes)
					eds.ParamsSection.ProxiedParamNodes.Add(item);

				foreach (AssemNode item in tempeds.AssemblySection.AssemNodes)
					eds.AssemblySection.AssemNodes.Add(item);
				foreach (ProxyAssemNode item in tempeds.AssemblySection.ProxyAssemNodes)
					eds.AssemblySection.ProxyAssemNodes.Add(item);
				foreach (ProxiedAssemNode item in tempeds.AssemblySection.ProxiedAssemNodes)
					eds.AssemblySection.ProxiedAssemNodes.Add(item);
			}
			catch {}
		}

		/// <summary>
		/// Each DoAdd* overload only wraps the node in its command and runs it through cp; the
		/// command performs the actual Add on the model.
		/// </summary>
		private void DoAddAssem(AssemNode assem)
		{
			cp.Do(new AddAssemCmd(this, assem));
		}

		private void DoAddAssem(ProxyAssemNode assem)
		{
			cp.Do(new AddAssemCmd(this, assem));
		}

		private void DoAddParam(ParamNode param)
		{
			cp.Do(new AddParamCmd(this, param));
		}

		private void DoAddParam(ProxyParamNode param)
		{
			cp.Do(new AddParamCmd(this, param));
		}

		private void DoAddRack(RackFields rack)
		{
			cp.Do(new AddRackCmd(this, rack));
		}

		private void DoAddGroup(GroupEntry grp)
		{
			cp.Do(new AddGroupCmd(this, grp));
		}

		/// <summary>
		/// The target assembly is the parent of a focused member node, or the focused node itself
		/// if it is an assembly. If focus is anywhere else, nothing is added.
		/// </summary>
		private void DoAddMember()
		{
			Items.IAnyAssemItem	parent = null;
			if (FocusedItem is Items.AssemMemberItem)
			{
				Item i = (Item)((Items.AssemMemberItem)FocusedItem).Parent;
				if (i is Items.IAnyAssemItem)
					parent = (Items.IAnyAssemItem)i;
			}
			else if (FocusedItem is Items.IAnyAssemItem)
			{
				parent = (Items.IAnyAssemItem)FocusedItem;
			}
			if (parent != null)
				parent.DoAddMember();
		}

		private void DoAddIoInfo()
		{
			cp.Do(new AddIoInfoCmd(this));
		}

		/// <summary>
		/// A new empty ConnectionEntry is appended to the input list; DoAddOutput does the same for
		/// the output list. Both need the I/O info section to exist.
		/// </summary>
		private void DoAddInput()
		{
			ConnectionEntry	entry = new ConnectionEntry();
			cp.Do(new AddConnectionCmd(true, this, entry));
		}

		private void DoAddOutput()
		{
			ConnectionEntry	entry = new ConnectionEntry();
			cp.Do(new AddConnectionCmd(false, this, entry));
		}

		/// <summary>
		/// Moves every selected member node one place within its assembly, then selects the moved
		/// members' nodes again. Down walks the collected list from last to first and Up from first
		/// to last. For example, when members 2 and 3 move up in tree order, member 2 moves to 1
		/// first and then member 3 moves to 2, so the pair stays together instead of swapping
		/// places.
		/// </summary>
		private void DoMoveMembers(Items.AssemItem.Direction direction)
		{
			using (UpdateLock)
			{
				ArrayList members = new ArrayList();
				// Only member nodes that sit under an assembly node are moved; anything else in
				// the selection is ignored.
				foreach (Item item in SelectedItems)
					if (item is Items.AssemMemberItem && item.Parent != null && item.Parent is Items.IAnyAssemItem)
						members.Add(item);

				int	kount = members.Count;
				int	step;
				int	j;
				if (direction == DeviceNetEdsEditor.Items.AssemItem.Direction.Down)
				{
					step = -1;
					j = kount - 1;
				}
				else
				{
					step = 1;
					j = 0;
				}

				ArrayList selecteds = new ArrayList();
				for (int i = 0; i < kount; i++, j += step)
				{
					Items.AssemMemberItem	member = (Items.AssemMemberItem)members[j];
					Items.IAnyAssemItem		parent = (Items.IAnyAssemItem)member.Parent;

					// When a move fails, the method returns at once. Members already moved stay
					// moved, and the reselection below is skipped.
					if (! parent.DoMoveMember(direction, member.Member))
						return;

					// find new nodes
					foreach (Item item in ((Item)parent).Items)
						if (item is Items.AssemMemberItem && member.Member.Equals(((Items.AssemMemberItem)item).Member))
						{
							selecteds.Add(item);
							break;
						}
				}
				// select these nodes
				foreach (Item item in selecteds)
					item.Selected = true;
			}
		}
		#endregion
		#endregion
		#region Helper Classes
        /// <summary>
        /// Base node type for this tree. Its Remove clears all children from the last one down
        /// before removing itself, so a whole branch goes in one call.
        /// </summary>
        public class Item : TreeListViewItem
        {
			private MyAST	ast;

			public MyAST Ast
			{
				get
				{
					return ast;
				}
			}

			public Item(string text) : base(text)
			{
			}

			public override void Remove()
			{
				while (Items.Count > 0)
					Items[Items.Count - 1].Remove();
				base.Remove();
			}
        }
		/// <summary>
		/// Holds the input logic for one EdsTree: key dispatch, right-click tracking and
		/// context-menu building and handling. Every action is forwarded to methods of that tree.
		/// </summary>
		private class EdsTreeController
		{
			private EdsTree						tree;
			private bool						rDown		= false;
	
			public EdsTreeController(EdsTree tree)
			{
				this.tree = tree;
			}

			#region Key Events
			/// <summary>
			/// Returns false when the key was handled, which stops default processing, and true
			/// otherwise. Delete is always handled. Insert is handled only for a single, focused
			/// selection, and then always returns false, even if the focused node matches no case.
			/// Cut, copy and paste need the Control modifier, read through Control.ModifierKeys.
			/// </summary>
			public bool KeyPressed(Keys key)
			{
				switch (key)
				{
					case Keys.Delete:
						tree.DeleteSelected();
						return false;
					case Keys.Insert:
						if (tree.SelectedItems.Count != 1 || tree.FocusedItem != tree.SelectedItems[0])
							break;
						// Order matters here. An assembly with members inserts a sibling assembly,
						// but an assembly with no members falls through to the member case. So
						// pressing Insert on an empty assembly adds a member, provided that node
						// implements IAnyAssemItem.
						if (tree.FocusedItem is Items.ProxiedAssemFolderItem ||
							(tree.FocusedItem is Items.ProxiedAssemItem && ((Items.ProxiedAssemItem)tree.FocusedItem).AssemNode.Members.Count > 0))
							tree.InsertItem(EdsWindow.Icon.ProxiedAssem);
						else if (tree.FocusedItem is Items.ProxyAssemFolderItem ||
							(tree.FocusedItem is Items.ProxyAssemItem && ((Items.ProxyAssemItem)tree.FocusedItem).AssemNode.Members.Count > 0))
							tree.InsertItem(EdsWindow.Icon.ProxyAssem);
						else if (tree.FocusedItem is Items.AssemFolderItem ||
							(tree.FocusedItem is Items.AssemItem && ((Items.AssemItem)tree.FocusedItem).AssemNode.Members.Count > 0))
							tree.InsertItem(EdsWindow.Icon.Assem);
						else if (tree.FocusedItem is Items.IAnyAssemItem || tree.FocusedItem is Items.AssemMemberItem)
							tree.InsertItem(EdsWindow.Icon.AssemMember);
						else if (tree.FocusedItem is Items.ParamFolderItem ||
								 tree.FocusedItem is Items.ParamItem)
							tree.InsertItem(EdsWindow.Icon.Param);
						else if (tree.FocusedItem is Items.ProxyParamFolderItem ||
								 tree.FocusedItem is Items.ProxyParamItem)
							tree.InsertItem(EdsWindow.Icon.ProxyParam);
						else if (tree.FocusedItem is Items.ProxiedParamFolderItem ||
								 tree.FocusedItem is Items.ProxiedParamItem)
							tree.InsertItem(EdsWindow.Icon.ProxiedParam);
						else if (tree.FocusedItem is Items.GroupsFolder ||
								 tree.FocusedItem is Items.GroupItem)
							tree.InsertItem(EdsWindow.Icon.Group);
						else if (tree.FocusedItem is Items.RacksFolder ||
								 tree.FocusedItem is Items.RackItem)
							tree.InsertItem(EdsWindow.Icon.NewRack);
						else if (tree.FocusedItem is Items.IoConItem)
							tree.InsertItem(((Items.IoConItem)tree.FocusedItem).IsInput ? EdsWindow.Icon.Input : EdsWindow.Icon.Output);
						return false;
					case Keys.X:
						if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
						{
							tree.EditCut();
							return false;
						}
						break;
					case Keys.C:
						if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
						{
							tree.EditCopy();
							return false;
						}
						break;
					case Keys.V:
						if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
						{
							tree.EditPaste();
							return false;
						}
						break;
				}
				return true;
			}
			#endregion
			public void OnMouseDown(MouseEventArgs e)
			{
				// Remembered so that OnMouseUp shows a menu only for a right-button press and
				// release pair on this control.
				rDown = e.Button == MouseButtons.Right;
			}
			public void OnMouseUp(MouseEventArgs e)
			{
				bool	wasRightButton = rDown;
				rDown = false;

				// Both operands are bool, so the non-short-circuit & gives the same result as &&.
				// rDown has already been reset above.
				if (e.Button == MouseButtons.Right & wasRightButton)
				{
					TreeListViewItem	item = (TreeListViewItem)tree.FocusedItem;
					SelectedTreeListViewItemCollection	coll = tree.SelectedItems;
					// A menu appears only when the focused node is the single selected node.
					if (item == null || ! item.Selected || coll.Count != 1 || coll[0] != item)
						return;

					ContextMenuStrip	popup = new ContextMenuStrip();
					// Folder nodes get only a "new" entry. Leaf nodes get "new", a separator and
					// "delete". Assembly nodes also get "add member". I/O nodes, folder or not,
					// get input, output and delete.
					if (item is Items.AssemFolderItem)
					{
						ToolStripMenuItem	newItem		= new ToolStripMenuItem(RM.GetString("menu.newAssem"), tree.imageList1.Images[(int)Icon.Assembly]);
						newItem.Click					+= new EventHandler(newAssem_Click);
						popup.Items.Add(newItem);
					}
					else if (item is Items.ProxyAssemFolderItem)
					{
						ToolStripMenuItem	newItem		= new ToolStripMenuItem(RM.GetString("menu.newProxyAssem"), tree.imageList1.Images[(int)Icon.ProxyAssem]);
						newItem.Click					+= new EventHandler(newProxyAssem_Click);
						popup.Items.Add(newItem);
					}
					else if (item is Items.ProxiedAssemFolderItem)
					{
						ToolStripMenuItem	newItem		= new ToolStripMenuItem(RM.GetString("menu.newProxiedAssem"), tree.imageList1.Images[(int)Icon.ProxiedAssem]);
						newItem.Click					+= new EventHandler(newProxiedAssem_Click);
						popup.Items.Add(newItem);
					}
					else if (item is Items.ProxyAssemItem)
					{
						ToolStripMenuItem	newItem		= new ToolStripMenuItem(RM.GetString("menu.newProxyAssem"), tree.imageList1.Images[(int)Icon.ProxyAssem]);
						newItem.Click					+= new EventHandler(newProxyAssem_Click);
						ToolStripMenuItem	memberItem	= new ToolStripMenuItem(RM.GetString("menu.addMember"), tree.imageList1.Images[(int)Icon.Member]);
						memberItem.Click				+= new EventHandler(newAssemMember_Click);
						ToolStripMenuItem	deleteItem	= new ToolStripMenuItem(RM.GetString("menu.delete"), tree.imageList1.Images[(int)Icon.Delete]);
						deleteItem.Click				+= new EventHandler(deleteItem_Click);
						popup.Items.AddRange(new ToolStripItem[] { newItem, memberItem, new ToolStripSeparator(), deleteItem });
					}
					else if (item is Items.ProxiedAssemItem)
					{
						ToolStripMenuItem	newItem		= new ToolStripMenuItem(RM.GetString("menu.newProxiedAssem"), tree.imageList1.Images[(int)Icon.ProxiedAssem]);
						newItem.Click					+= new EventHandler(newProxiedAssem_Click);
						ToolStripMenuItem	memberItem	= new ToolStripMenuItem(RM.GetString("menu.addMember"), tree.imageList1.Images[(int)Icon.Member]);
						memberItem.Click				+= new EventHandler(newAssemMember_Click);
						ToolStripMenuItem	deleteItem	= new ToolStripMenuItem(RM.GetString("menu.delete"), tree.imageList1.Images[(int)Icon.Delete]);
						deleteItem.Click				+= new EventHandler(deleteItem_Click);
						popup.Items.AddRange(new ToolStripItem[] { newItem, memberItem, new ToolStripSeparator(), deleteItem });
					}
					else if (item is Items.AssemItem)
					{
						ToolStripMenuItem	newItem		= new ToolStripMenuItem(RM.GetString("menu.newAssem"), tree.imageList1.Images[(int)Icon.Assembly]);
						newItem.Click					+= new EventHandler(newAssem_Click);
						ToolStripMenuItem	memberItem	= new ToolStripMenuItem(RM.GetString("menu.addMember"), tree.imageList1.Images[(int)Icon.Member]);
						memberItem.Click				+= new EventHandler(newAssemMember_Click);
						ToolStripMenuItem	deleteItem	= new ToolStripMenuItem(RM.GetString("menu.delete"), tree.imageList1.Images[(int)Icon.Delete]);
						deleteItem.Click				+= new EventHandler(deleteItem_Click);
						popup.Items.AddRange(new ToolStripItem[] { newItem, memberItem, new ToolStripSeparator(), deleteItem });
					}
					else if (item is Items.AssemMemberItem)
					{
						ToolStripMenuItem	memberItem	= new ToolStripMenuItem(RM.GetString("menu.addMember"), tree.imageList1.Images[(int)Icon.Member]);
						memberItem.Click				+= new EventHandler(newAssemMember_Click);
						ToolStripMenuItem	deleteItem	= new ToolStripMenuItem(RM.GetString("menu.delete"), tree.imageList1.Images[(int)Icon.Delete]);
						deleteItem.Click				+= new EventHandler(deleteItem_Click);
						popup.Items.AddRange(new ToolStripItem[] { memberItem, new ToolStripSeparator(), deleteItem });
					}
					else if (item is Items.ProxyParamFolderItem || item is Items.ProxyParamItem)
					{
						ToolStripMenuItem	newItem		= new ToolStripMenuItem(RM.GetString("menu.newProxyParam"), tree.imageList1.Images[(int)Icon.ProxyParam]);
						newItem.Click					+= new EventHandler(newParam_Click);
						ToolStripMenuItem	deleteItem	= new ToolStripMenuItem(RM.GetString("menu.delete"), tree.imageList1.Images[(int)Icon.Delete]);
						deleteItem.Click				+= new EventHandler(deleteItem_Click);
						if (tree.FocusedItem is Items.ProxyParamFolderItem)
							popup.Items.Add(newItem);
						else
							popup.Items.AddRange(new ToolStripItem[] { newItem, new ToolStripSeparator(), deleteItem });
					}
					else if (item is Items.ProxiedParamFolderItem || item is Items.ProxiedParamItem)
					{
						ToolStripMenuItem	newItem		= new ToolStripMenuItem(RM.GetString("menu.newProxiedParam"), tree.imageList1.Images[(int)Icon.ProxiedParam]);
						newItem.Click					+= new EventHandler(newParam_Click);
						ToolStripMenuItem	deleteItem	= new ToolStripMenuItem(RM.GetString("menu.delete"), tree.imageList1.Images[(int)Icon.Delete]);
						deleteItem.Click				+= new EventHandler(deleteItem_Click);
						if (item is Items.ProxiedParamFolderItem)
							popup.Items.Add(newItem);
						else
							popup.Items.AddRange(new ToolStripItem[] { newItem, new ToolStripSeparator(), deleteItem });
					}
					else if (item is Items.ParamFolderItem || item is Items.ParamItem)
					{
						ToolStripMenuItem	newItem		= new ToolStripMenuItem(RM.GetString("menu.newParam"), tree.imageList1.Images[(int)Icon.Parameter]);
						newItem.Click					+= new EventHandler(newParam_Click);
						ToolStripMenuItem	deleteItem	= new ToolStripMenuItem(RM.GetString("menu.delete"), tree.imageList1.Images[(int)Icon.Delete]);
						deleteItem.Click				+= new EventHandler(deleteItem_Click);
						if (item is Items.ParamFolderItem)
							popup.Items.Add(newItem);
						else
							popup.Items.AddRange(new ToolStripItem[] { newItem, new ToolStripSeparator(), deleteItem });
					}
					else if (item is Items.GroupsFolder || item is Items.GroupItem)
					{
						ToolStripMenuItem	newItem		= new ToolStripMenuItem(RM.GetString("menu.newGroup"), tree.imageList1.Images[(int)Icon.Group]);
						newItem.Click					+= new EventHandler(newGroup_Click);
						ToolStripMenuItem	deleteItem	= new ToolStripMenuItem(RM.GetString("menu.delete"), tree.imageList1.Images[(int)Icon.Delete]);
						deleteItem.Click				+= new EventHandler(deleteItem_Click);
						if (item is Items.GroupsFolder)
							popup.Items.Add(newItem);
						else
							popup.Items.AddRange(new ToolStripItem[] { newItem, new ToolStripSeparator(), deleteItem });
					}
					else if (item is Items.RacksFolder || item is Items.RackItem)
					{
						ToolStripMenuItem	newItem		= new ToolStripMenuItem(RM.GetString("menu.newRack"), tree.imageList1.Images[(int)Icon.Rack]);
						newItem.Click					+= new EventHandler(newRack_Click);
						ToolStripMenuItem	deleteItem	= new ToolStripMenuItem(RM.GetString("menu.delete"), tree.imageList1.Images[(int)Icon.Delete]);
						deleteItem.Click				+= new EventHandler(deleteItem_Click);
						if (item is Items.RacksFolder)
							popup.Items.Add(newItem);
						else
							popup.Items.AddRange(new ToolStripItem[] { newItem, new ToolStripSeparator(), deleteItem });
					}
					else if (item is Items.IoInfoFolder || item is Items.IoConItem)
					{
						ToolStripMenuItem	inputItem	= new ToolStripMenuItem(RM.GetString("menu.newInput"), tree.imageList1.Images[(int)Icon.Input]);
						inputItem.Click					+= new EventHandler(newInput_Click);
						ToolStripMenuItem	outputItem	= new ToolStripMenuItem(RM.GetString("menu.newOutput"), tree.imageList1.Images[(int)Icon.Output]);
						outputItem.Click				+= new EventHandler(newOutput_Click);
						ToolStripMenuItem	deleteItem	= new ToolStripMenuItem(RM.GetString("menu.delete"), tree.imageList1.Images[(int)Icon.Delete]);
						deleteItem.Click				+= new EventHandler(deleteItem_Click);
						popup.Items.AddRange(new ToolStripItem[] { inputItem, outputItem, new ToolStripSeparator(), deleteItem });
					}
					// Node types not covered above produce an empty menu, which is not shown.
					if (popup.Items.Count == 0)
						return;
					
					// Mouse coordinates are relative to the control, so they are converted to
					// screen coordinates for the popup.
					popup.Show(tree.PointToScreen(new Point(e.X, e.Y)));
				}
			}
			private void deleteItem_Click(object sender, System.EventArgs e)
			{
				tree.DeleteSelected();
			}
			private void newAssem_Click(object sender, System.EventArgs e)
			{
				tree.InsertItem(EdsWindow.Icon.Assem);
			}
			private void newProxyAssem_Click(object sender, System.EventArgs e)
			{
				tree.InsertItem(EdsWindow.Icon.ProxyAssem);
			}
			private void newProxiedAssem_Click(object sender, System.EventArgs e)
			{
				tree.InsertItem(EdsWindow.Icon.ProxiedAssem);
			}
			private void newAssemMember_Click(object sender, System.EventArgs e)
			{
				tree.InsertItem(EdsWindow.Icon.AssemMember);
			}
			/// <summary>
			/// The three parameter menus share this handler, so the kind of parameter is chosen
			/// from the node focused at click time.
			/// </summary>
			private void newParam_Click(object sender, System.EventArgs e)
			{
				TreeListViewItem	item = (TreeListViewItem)tree.FocusedItem;
				if (item is Items.ParamFolderItem || item is Items.ParamItem)
					tree.InsertItem(EdsWindow.Icon.Param);
				else if (item is Items.ProxyParamFolderItem || item is Items.ProxyParamItem)
					tree.InsertItem(EdsWindow.Icon.ProxyParam);
				else if (item is Items.ProxiedParamFolderItem || item is Items.ProxiedParamItem)
					tree.InsertItem(EdsWindow.Icon.ProxiedParam);
			}
			private void newGroup_Click(object sender, System.EventArgs e)
			{
				tree.InsertItem(EdsWindow.Icon.Group);
			}
			private void newRack_Click(object sender, System.EventArgs e)
			{
				tree.InsertItem(EdsWindow.Icon.NewRack);
			}
			private void newInput_Click(object sender, System.EventArgs e)
			{
				tree.InsertItem(EdsWindow.Icon.Input);
			}
			private void newOutput_Click(object sender, System.EventArgs e)
			{
				tree.InsertItem(EdsWindow.Icon.Output);
			}
		}
		/// <summary>
		/// Stores an assembly node of any kind as object and adds it to the model in Do. Reversible
		/// is false and Undo returns false, so the processor cannot undo it.
		/// </summary>
		private class AddAssemCmd : ICommand
		{
			private EdsTree					edsTree;
			private object					assem;

			public AddAssemCmd(EdsTree edsTree, AssemNode assem)
			{
				this.edsTree	= edsTree;
				this.assem		= assem;
			}

			public AddAssemCmd(EdsTree edsTree, ProxyAssemNode assem)
			{
				this.edsTree	= edsTree;
				this.assem		= assem;
			}
			public bool Reversible
			{
				get
				{
					return false;
				}
			}

			public bool Undo()
			{
				return false;
			}

			public string Name
			{
				get
				{
					return string.Format(RM.GetString("command.addAssem"));
				}
			}

			public bool Do()
			{
				// The most specific node type is tested first, so a node that would also pass a
				// later test still reaches its own Add overload.
				if (assem is ProxiedAssemNode)
					edsTree.Eds.Add((ProxiedAssemNode)assem);
				else if (assem is ProxyAssemNode)
					edsTree.Eds.Add((ProxyAssemNode)assem);
				else if (assem is AssemNode)
					edsTree.Eds.Add((AssemNode)assem);
				else
				{
					return false;
				}
				return true;
			}
		}
		private class AddParamCmd : ICommand
		{
			private EdsTree					edsTree;
			private object					param;

			public AddParamCmd(EdsTree edsTree, ParamNode param)
			{
				this.edsTree	= edsTree;
				this.param		= param;
			}

			public AddParamCmd(EdsTree edsTree, ProxyParamNode param)
			{
				this.edsTree	= edsTree;
				this.param		= param;
			}

			public bool Reversible
			{
				get
				{
					return false;
				}
			}

			public bool Undo()
			{
				return false;
			}

			public string Name
			{
				get
				{
					return string.Format(RM.GetString("command.addParam"));
				}
			}

			public bool Do()
			{
				// The same test order as in AddAssemCmd: proxied before proxy before plain, so
				// each node reaches its own Add overload.
				if (param is ProxiedParamNode)
					edsTree.Eds.Add((ProxiedParamNode)param);
				else if (param is ProxyParamNode)
					edsTree.Eds.Add((ProxyParamNode)param);
				else if (param is ParamNode)
					edsTree.Eds.Add((ParamNode)param);
				else
				{
					return false;
				}
				return true;
			}
		}
		/// <summary>
		/// Appends a rack to the model's modular section and cannot be undone. Do assumes that
		/// ModularSection is present.
		/// </summary>
		private class AddRackCmd : ICommand
		{
			private EdsTree					edsTree;
			private RackFields				rack;

			public AddRackCmd(
				EdsTree tree, 
				RackFields r)
			{
				// parameters are never expected to be null
				edsTree		= tree;
				rack		= r;
			}

			public bool Reversible
			{
				get
				{
					return false;
				}
			}

			public bool Undo()
			{
				return false;
			}

			public string Name
			{
				get
				{
					return string.Format(RM.GetString("command.addRack"));
				}
			}

			public bool Do()
			{
				edsTree.Eds.ModularSection.Racks.Add(rack);
				return true;
			}
		}
		private class AddGroupCmd : ICommand
		{
			private EdsTree					edsTree;
			private GroupEntry				group;

			public AddGroupCmd(
				EdsTree tree, 
				GroupEntry grp)
			{
				// parameters are never expected to be null
				edsTree		= tree;
				group		= grp;
			}

			public bool Reversible
			{
				get
				{
					return false;
				}
			}

			public bool Undo()
			{
				return false;
			}

			public string Name
			{
				get
				{
					return string.Format(RM.GetString("command.addGroup"));
				}
			}

			/// <summary>
			/// Creates the groups section on first use, so adding a group works on a model that had
			/// no groups.
			/// </summary>
			public bool Do()
			{
				if (edsTree.Eds.GroupsSection == null)
					edsTree.Eds.GroupsSection = new GroupSection();
				edsTree.Eds.GroupsSection.Groups.Add(group);
				return true;
			}
		}
		/// <summary>
		/// Appends a connection entry to the input list when bIn is true and to the output list
		/// otherwise. Do assumes that IoInfoSection is present. It cannot be undone.
		/// </summary>
		private class AddConnectionCmd : ICommand
		{
			private EdsTree					edsTree;
			private ConnectionEntry			entry;
			private bool					bIn;

			public AddConnectionCmd(
				bool bIn, 
				EdsTree tree, 
				ConnectionEntry e)
			{
				// parameters are never expected to be null
				edsTree		= tree;
				entry		= e;
				this.bIn	= bIn;
			}

			public bool Reversible
			{
				get
				{
					return false;
				}
			}

			public bool Undo()
			{
				return false;
			}

			public string Name
			{
				get
				{
					return string.Format(RM.GetString("command.addConnection"));
				}
			}

			public bool Do()
			{
				if (bIn)
					edsTree.Eds.IoInfoSection.Input.AddNew(entry);
				else
					edsTree.Eds.IoInfoSection.Output.AddNew(entry);
				return true;
			}
		}
		private class AddIoInfoCmd : ICommand
		{
			private EdsTree					edsTree;

			public AddIoInfoCmd(
				EdsTree tree)
			{
				// parameters are never expected to be null
				edsTree		= tree;
			}

			public bool Reversible
			{
				get
				{
					return false;
				}
			}

			public bool Undo()
			{
				return false;
			}

			public string Name
			{
				get
				{
					return string.Format(RM.GetString("command.addIOInfoSection"));
				}
			}

			/// <summary>
			/// Sets a new empty I/O info section on the model and adds its folder node at the end
			/// of the top level, which then lets DoAddInput and DoAddOutput work.
			/// </summary>
			public bool Do()
			{
				edsTree.eds.IoInfoSection = new IoInfo();
				edsTree.DisplayIoInfo();
				return true;
			}
		}
		#endregion
	}
}
