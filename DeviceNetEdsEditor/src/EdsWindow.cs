using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Command;
using ControlsBase;
using DeviceNetEdsTextEditor;
using Eds.DeviceNet;

namespace DeviceNetEdsEditor
{
	/// <summary>
	/// Document of one vendor's DeviceNet description files in the EDS pool: the module tree
	/// (racks, modules, linear files) on the left, the chosen file's EdsTree or its source text on
	/// the right. Edits run as commands through this window, which marks the shown file modified;
	/// Save writes the modified files into the pool.
	/// </summary>
	public class EdsWindow : Control, IDocument, ICommandProcessor
	{
		/// <summary>
		/// Tool bar commands. The values are the buttons' ImageIndex, so the order must match the
		/// tool bar image list.
		/// </summary>
		public enum Icon
		{
			Delete,			// 0
			NewRack,		// 1
			NewModule,		// 2
			NewLinear,		// 3
			Group,			// 4
			Param,			// 5
			ProxyParam,		// 6
			ProxiedParam,	// 7
			Assem,			// 8
			ProxyAssem,		// 9
			ProxiedAssem,	// 10
			IoInfo,			// 11
			Input,			// 12
			Output,			// 13
			AssemMember,	// 14
			Up,				// 15
			Down,			// 16
		}

		private EdsEditorPrj		edsEditorPrj;
		private bool				configuration;
		private string				vendorName;
		private CommandProcessor	commandProcessor	= new CommandProcessor();

		private Panel				modulePanel			= new Panel();
		private ToolBar				toolBar2			= new ToolBar();
		private ModuleTree			moduleTree			= new ModuleTree();
		private Splitter			splitter			= new Splitter();
		private Panel				edsPanel			= new Panel();
		private ToolBar				toolBar1			= new ToolBar();
		private EdsTree				edsTree;
		private EditControl			textView			= new EditControl();
		private ImageList			toolImages;

		/// <summary>
		/// The file shown as source text and the text it was given, to see whether it was edited.
		/// </summary>
		private EdsEditorPrj.EdsItem	sourceItem;
		private string					sourceText;
		private bool					sourceShown;
		private bool					modified;
		private bool					disposed;

		/// <summary>
		/// Opens the pool files of a vendor. In configuration mode the files in the pool are
		/// edited, but none are created or deleted, so the module tree's tool bar is left out.
		/// </summary>
		public EdsWindow(ushort vendorID, bool configuration)
		{
			this.configuration = configuration;
			VendorID vendor;
			vendorName = VendorIDs.Instance.GetVendor(vendorID, out vendor) ? vendor.Name : vendorID.ToString();
			Text = string.Format(RM.GetString(configuration ? "window.edsConfiguration" : "window.edsEditor"), vendorName);

			toolImages = CreateToolImages();
			edsTree = new EdsTree(this);

			toolBar2.ImageList = toolImages;
			toolBar2.Appearance = ToolBarAppearance.Flat;
			toolBar2.Divider = false;
			toolBar2.ShowToolTips = true;
			toolBar2.Buttons.AddRange(Buttons(Icon.Delete, Icon.NewRack, Icon.NewModule, Icon.NewLinear));
			toolBar2.ButtonClick += new ToolBarButtonClickEventHandler(moduleTree.toolBar2_ButtonClick);
			toolBar2.Visible = !configuration;

			toolBar1.ImageList = toolImages;
			toolBar1.Appearance = ToolBarAppearance.Flat;
			toolBar1.Divider = false;
			toolBar1.ShowToolTips = true;
			toolBar1.Buttons.AddRange(Buttons(Icon.Delete, Icon.NewRack, Icon.Group, Icon.Param, Icon.ProxyParam, Icon.ProxiedParam,
				Icon.Assem, Icon.ProxyAssem, Icon.ProxiedAssem, Icon.IoInfo, Icon.Input, Icon.Output, Icon.AssemMember, Icon.Up, Icon.Down));
			toolBar1.ButtonClick += new ToolBarButtonClickEventHandler(toolBar1_ButtonClick);

			// With docking, controls later in the collection are laid out first: the tool bars
			// take the top, the trees fill the rest.
			moduleTree.Dock = DockStyle.Fill;
			modulePanel.Controls.AddRange(new Control[] { moduleTree, toolBar2 });
			modulePanel.Dock = DockStyle.Left;
			modulePanel.Width = 250;
			splitter.Dock = DockStyle.Left;
			edsTree.Dock = DockStyle.Fill;
			textView.Dock = DockStyle.Fill;
			textView.Visible = false;
			edsPanel.Controls.AddRange(new Control[] { edsTree, textView, toolBar1 });
			// The tree and the source text fill the same place; the source text is shown only
			// while it is in front (Mono stacks the windows of docked controls in their own order).
			edsPanel.Dock = DockStyle.Fill;
			Controls.AddRange(new Control[] { edsPanel, splitter, modulePanel });

			moduleTree.ShowEds += new ModuleTree.ShowEdsDelegate(moduleTree_ShowEds);
			edsEditorPrj = new EdsEditorPrj(Pool.Instance, vendorID);
			moduleTree.Init(edsEditorPrj);

			Application.Idle += new EventHandler(Application_Idle);
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				disposed = true;
				Application.Idle -= new EventHandler(Application_Idle);
				moduleTree.ShowEds -= new ModuleTree.ShowEdsDelegate(moduleTree_ShowEds);
				moduleTree.Dispose();
				edsTree.Dispose();
				textView.Dispose();
				toolImages.Dispose();
			}
			base.Dispose(disposing);
		}

		private ToolBarButton[] Buttons(params Icon[] icons)
		{
			ToolBarButton[] buttons = new ToolBarButton[icons.Length];
			for (int i = 0; i < icons.Length; i++)
			{
				buttons[i] = new ToolBarButton();
				buttons[i].ImageIndex = (int)icons[i];
				buttons[i].ToolTipText = RM.GetString(string.Concat("toolTip.", icons[i]));
			}
			return buttons;
		}

		/// <summary>
		/// Placeholder pictures in Icon order: a framed square with the first letters of the name.
		/// </summary>
		private static ImageList CreateToolImages()
		{
			ImageList images = new ImageList();
			images.ColorDepth = ColorDepth.Depth32Bit;
			images.ImageSize = new Size(16, 16);
			using (Font font = new Font(FontFamily.GenericSansSerif, 6f))
			{
				foreach (string name in Enum.GetNames(typeof(Icon)))
				{
					Bitmap bitmap = new Bitmap(16, 16);
					using (Graphics g = Graphics.FromImage(bitmap))
					{
						g.DrawRectangle(Pens.Gray, 0, 0, 15, 15);
						g.DrawString(name.Substring(0, 2), font, Brushes.Black, 1, 3);
					}
					images.Images.Add(bitmap);
				}
			}
			return images;
		}

		public EdsEditorPrj EditorPrj
		{
			get { return edsEditorPrj; }
		}

		#region Showing a file

		/// <summary>
		/// The module tree picked a file: its tree, or its source when asked for.
		/// </summary>
		private void moduleTree_ShowEds(object sender, ModuleTree.ShowEdsEventArgs args)
		{
			if (!ApplySource())
				return;
			if (args.ShowSource)
				ShowSource(args.Eds);
			else
			{
				edsTree.Init(edsEditorPrj, args.Eds);
				sourceShown = false;
				textView.Visible = false;
				edsTree.BringToFront();
			}
			RaiseModifiedChanged();
		}

		private void ShowSource(EdsEditorPrj.EdsItem item)
		{
			sourceItem = item;
			sourceText = item.Eds.SaveText();
			textView.Text = sourceText;
			textView.Modified = false;
			sourceShown = true;
			textView.Visible = true;
			textView.BringToFront();
		}

		/// <summary>
		/// Reads back the source text when it was edited and gives the file its new content.
		/// Returns false, and keeps the source shown, when the text has errors; they are reported
		/// under this window's file name, so the message window leads back here.
		/// </summary>
		private bool ApplySource()
		{
			if (sourceItem == null || !sourceShown)
				return true;
			string text = textView.Text;
			if (text.TrimEnd() == sourceText.TrimEnd())
				return true;
			MessageCounter counter = new MessageCounter(CommonWindows.Instance.MessageWindow);
			DnEds eds;
			try
			{
				eds = new Eds.DeviceNet.Reader.Reader().Read(text, FileName, counter);
			}
			catch (Exception ex)
			{
				CommonWindows.Instance.MessageWindow.Print(MessageFileType.DeviceNet, FileName, -1, -1, ex.Message);
				return false;
			}
			if (counter.Count > 0)
				return false;
			sourceItem.SetEds(eds);
			sourceItem.Modified = true;
			sourceText = text;
			// The tree shows the file again from its new content.
			if (edsTree.EdsItem == sourceItem)
				edsTree.Init(edsEditorPrj, null);
			moduleTree.Invalidate();
			RaiseModifiedChanged();
			return true;
		}

		#endregion

		#region Tool bars

		private void toolBar1_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			edsTree.InsertItem((Icon)e.Button.ImageIndex);
		}

		/// <summary>
		/// Enables the buttons that apply to the selection and the shown file.
		/// </summary>
		private void Application_Idle(object sender, EventArgs e)
		{
			if (!Visible)
				return;
			foreach (ToolBarButton button in toolBar2.Buttons)
			{
				switch ((Icon)button.ImageIndex)
				{
					case Icon.Delete:
						button.Enabled = moduleTree.FocusedItem is ModuleTree.IItem && moduleTree.SelectedItems.Count > 0;
						break;
					case Icon.NewModule:
						button.Enabled = moduleTree.AddModuleValid();
						break;
				}
			}
			DnEds eds = sourceShown ? null : edsTree.Eds;
			foreach (ToolBarButton button in toolBar1.Buttons)
				button.Enabled = eds != null && ToolEnabled((Icon)button.ImageIndex, eds);
		}

		private bool ToolEnabled(Icon icon, DnEds eds)
		{
			bool linear = Pool.IsLinear(eds);
			object focused = edsTree.FocusedItem;
			switch (icon)
			{
				case Icon.Delete:
					foreach (object item in edsTree.SelectedItems)
						if (item is IRemoveable)
							return true;
					return false;
				case Icon.NewRack:
					// Racks a module plugs into; a rack or a linear file has none.
					return !linear && !Pool.IsRack(eds);
				case Icon.ProxyParam:
				case Icon.ProxiedParam:
				case Icon.ProxyAssem:
				case Icon.ProxiedAssem:
					return !linear;
				case Icon.IoInfo:
					return eds.IoInfoSection == null;
				case Icon.Input:
				case Icon.Output:
					return eds.IoInfoSection != null;
				case Icon.AssemMember:
					return focused is Items.IAnyAssemItem || focused is Items.AssemMemberItem;
				case Icon.Up:
				case Icon.Down:
					foreach (object item in edsTree.SelectedItems)
						if (item is Items.AssemMemberItem)
							return true;
					return false;
			}
			return true;
		}

		#endregion

		#region IDocument

		public event EventHandler ModifiedChanged;

		private void RaiseModifiedChanged()
		{
			bool now = Modified;
			if (now == modified)
				return;
			modified = now;
			if (ModifiedChanged != null)
				ModifiedChanged(this, new EventArgs());
		}

		/// <summary>
		/// The vendor's place in the pool: the files of the window live in the pool folder, so
		/// this names no file of its own.
		/// </summary>
		public string FileName
		{
			get
			{
				string name = vendorName;
				foreach (char c in Path.GetInvalidFileNameChars())
					name = name.Replace(c, '_');
				string dir = Path.GetDirectoryName(typeof(Pool).Assembly.Location);
				return Path.Combine(Path.Combine(dir, ApplicationSettings.Settings.Instance.ModularEdsPoolLocation), name);
			}
		}

		public string SaveFilter
		{
			get { return null; }
		}

		/// <summary>
		/// True while any file of the project has unsaved changes. The files keep their own flags,
		/// which only Save clears, so setting is ignored.
		/// </summary>
		public bool Modified
		{
			get { return edsEditorPrj.Modified; }
			set { }
		}

		/// <summary>
		/// The window works on the pool, not on a file of its own.
		/// </summary>
		public bool Load(string fileName)
		{
			return false;
		}

		/// <summary>
		/// Writes every modified file into the pool under its key's name.
		/// </summary>
		public bool Save(string fileName)
		{
			if (!ApplySource())
				return false;
			try
			{
				edsEditorPrj.Save();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
				return false;
			}
			moduleTree.Invalidate();
			RaiseModifiedChanged();
			return true;
		}

		/// <summary>
		/// Errors of this window are in the source text of the shown file.
		/// </summary>
		public void ShowError(int line, int column, string message)
		{
			if (!sourceShown)
			{
				if (edsTree.EdsItem == null)
					return;
				ShowSource(edsTree.EdsItem);
			}
			textView.ShowError(line, column, message);
		}

		public UI.Status UpdateUI(string UIElement)
		{
			switch (UIElement)
			{
				case "&Save":
					return Modified ? UI.Status.Enabled : UI.Status.Disabled;
				case "Undo":
				case "Redo":
					if (sourceShown)
						return textView.UpdateUI(UIElement);
					return (UIElement == "Undo" ? UndoStack : RedoStack).Length > 0 ? UI.Status.Enabled : UI.Status.Disabled;
				case "&Copy":
				case "&Paste":
					return !sourceShown && edsTree.Eds != null ? UI.Status.Enabled : UI.Status.Disabled;
				case "P&roperties":
					return UI.Status.Enabled;
			}
			return UI.Status.Disabled;
		}

		public void EditCut()
		{
			if (!sourceShown)
				edsTree.EditCut();
		}

		public void EditCopy()
		{
			if (!sourceShown)
				edsTree.EditCopy();
		}

		/// <summary>
		/// Pasted entries go straight into the shown file, which then counts as modified.
		/// </summary>
		public void EditPaste()
		{
			if (sourceShown || edsTree.EdsItem == null)
				return;
			edsTree.EditPaste();
			edsTree.EdsItem.Modified = true;
			moduleTree.Invalidate();
			RaiseModifiedChanged();
		}

		public void UpdatePropertyEditor()
		{
			edsTree.UpdatePropertyEditor();
		}

		public DocumentType Type
		{
			get { return configuration ? DocumentType.EdsConfiguration : DocumentType.DeviceNetEdsEditor; }
		}

		#endregion

		#region ICommandProcessor

		/// <summary>
		/// Undo and redo belong to the source text while it is shown.
		/// </summary>
		private ICommandProcessor Processor
		{
			get { return sourceShown ? (ICommandProcessor)textView : commandProcessor; }
		}

		public ICommand[] UndoStack
		{
			get { return Processor.UndoStack; }
		}

		public ICommand[] RedoStack
		{
			get { return Processor.RedoStack; }
		}

		/// <summary>
		/// The tree's edits: a done command marks the shown file modified.
		/// </summary>
		public bool Do(ICommand command)
		{
			if (!commandProcessor.Do(command))
				return false;
			if (edsTree.EdsItem != null)
				edsTree.EdsItem.Modified = true;
			moduleTree.Invalidate();
			RaiseModifiedChanged();
			return true;
		}

		public ICommand[] Undo(int commands)
		{
			return Processor.Undo(commands);
		}

		public ICommand[] Redo(int commands)
		{
			return Processor.Redo(commands);
		}

		#endregion
	}
}
