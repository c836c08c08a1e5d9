/*
 * Shows the state of the active CAN interface in a status bar with four panels: a stretching panel
 * with the active document's status text, an owner-drawn interface panel with an LED icon, a bus
 * load text and an owner-drawn bus load history graph. Assigning CanInterface builds the panels
 * once and starts two update paths. The Application.Idle handler refreshes the texts and the LED
 * on every idle pass, and a one-second timer appends a bus load sample to the graph and repaints.
 * OnDrawItem forwards painting to the two owner-drawn panels, and a right-click menu resets the
 * interface or sets its clock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CanComm;
using CanOpenProtocol;
using ControlsBase;

namespace SysaTix
{
	public class SysaTixStatusBar : StatusBar, IDisposable
	{
		private ActiveCanInterface canInterface;
		private Bitmap greenLedBitmap;
		private Bitmap redLedBitmap;
		private Bitmap grayLedBitmap;
		private Bitmap orangeLedBitmap;

		/// <summary>
		/// Icons built once in InitPanels from the bitmaps above; the interface panel's icon is
		/// compared by reference against these, so each state must reuse the same instance.
		/// </summary>
		private Icon greenLed;
		private Icon redLed;
		private Icon grayLed;
		private Icon orangeLed;

		private System.Windows.Forms.ImageList imageList1;
		private System.ComponentModel.IContainer components;

		public ActiveCanInterface CanInterface
		{
			set
			{
				canInterface = value;
				InitPanels();
			}
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SysaTixStatusBar));
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "");
			this.imageList1.Images.SetKeyName(1, "");
			this.imageList1.Images.SetKeyName(2, "");
			this.imageList1.Images.SetKeyName(3, "ledOrange.png");
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		/// <summary>
		/// Indexed by the Panel enum; AddRange adds them in that order, which is also their
		/// left-to-right order, and COUNT sizes the array.
		/// </summary>
		private StatusBarPanel[] panels = new StatusBarPanel[(int)Panel.COUNT];
		private BusLoadGraphPanel busLoadGraphPanel = new BusLoadGraphPanel();

		enum Images
		{
			LedGreen = 0,
			LedRed = 1,
			LedGray = 2,
			LedOrange = 3
		}

		enum Panel
		{
			Filler,
			Interface,
			BusLoad,
			BusLoadGraph,
			COUNT
		}

		public SysaTixStatusBar()
		{
			InitializeComponent();
		}

		bool init = false;

		private void InitPanels()
		{
			// Runs once: later assignments of CanInterface replace the interface but keep the
			// existing panels, timer and Idle handler.
			if (init) return;
			init = true;

			greenLedBitmap = new Bitmap(imageList1.Images[(int)Images.LedGreen]);
			redLedBitmap = new Bitmap(imageList1.Images[(int)Images.LedRed]);
			grayLedBitmap = new Bitmap(imageList1.Images[(int)Images.LedGray]);
			orangeLedBitmap = new Bitmap(imageList1.Images[(int)Images.LedOrange]);

			greenLed = Icon.FromHandle(greenLedBitmap.GetHicon());
			redLed = Icon.FromHandle(redLedBitmap.GetHicon());
			grayLed = Icon.FromHandle(grayLedBitmap.GetHicon());
			orangeLed = Icon.FromHandle(orangeLedBitmap.GetHicon());

			{
				var pi = new StatusBarPanel();
				pi.AutoSize = StatusBarPanelAutoSize.Spring;
				panels[(int)Panel.Filler] = pi;
			}

			{
				var pi = new InterfaceStatusPanel();
				pi.AutoSize = StatusBarPanelAutoSize.Contents;
				panels[(int)Panel.Interface] = pi;
				interfaceStatusPanel = pi;
            }

			{
				var pi = new StatusBarPanel();
				pi.Width = 50;
				pi.Alignment = HorizontalAlignment.Right;
				panels[(int)Panel.BusLoad] = pi;
			} 

			{
				var pi = busLoadGraphPanel;
				pi.Width = 100;
				panels[(int)Panel.BusLoadGraph] = pi;
			}

			Panels.AddRange(panels);
			DrawItem += OnDrawItem;
			ShowPanels = true;
			Application.Idle += Application_Idle;

			// adjust timer here
			timer.Tick += OnTimer;
			// Bus load is sampled into the graph once per second, while the texts and the LED
			// follow every idle pass.
			timer.Interval = 1000;
			timer.Start();
		}


		bool disposed = false;
		bool stopped = false;

		/// <summary>
		/// Hides Component.Dispose; base.Dispose calls Dispose(true) a second time, which the
		/// disposed flag turns into a no-op.
		/// </summary>
		public new void Dispose()
		{
			Dispose(true);
			base.Dispose();
			GC.SuppressFinalize(this);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposed) return;
			disposed = true;

			if (disposing)
			{
				StopUpdate();
				Application.Idle -= Application_Idle;

				if (grayLedBitmap != null)
				{
					grayLedBitmap.Dispose();
				}

				if (greenLedBitmap != null)
				{
					greenLedBitmap.Dispose();
				}

				if (redLedBitmap != null)
				{
					redLedBitmap.Dispose();
				}

				if (orangeLedBitmap != null)
				{
					orangeLedBitmap.Dispose();
				}

				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Detaches OnTimer so the timer no longer updates the panels or the graph; the stopped
		/// flag makes repeated calls harmless.
		/// </summary>
		public void StopUpdate()
		{
			if (stopped) return;
			stopped = true;

			timer.Tick -= OnTimer;
		}

		private void Application_Idle(object sender, EventArgs e)
		{
			// Mono raises Idle in the message loop of every thread (the licence wizard of a restored
			// interface runs on a worker thread), .NET only in the subscriber's: the panels are the UI thread's.
			if (InvokeRequired) return;
			// Any exception leaves the panels as they are until the next idle pass.
			try
			{
				// The filler panel keeps its last text while the active document does not
				// implement IStatusBarText.
				if (MainFrame.instance.ActiveDocument() != null && MainFrame.instance.ActiveDocument() is IStatusBarText) panels[(int)Panel.Filler].Text = ((IStatusBarText)MainFrame.instance.ActiveDocument()).StatusText;

				var ci = canInterface.Active;
				if (!ci.Online)
				{
					if (panels[(int)Panel.Interface].Icon != grayLed) panels[(int)Panel.Interface].Icon = grayLed;
					panels[(int)Panel.Interface].Text = RM.GetString("offline");
					panels[(int)Panel.BusLoad].Text = string.Empty;
				}
				else
				{
					// The detailed format, with passive suffix, baud rate and node number, is used
					// only when the active view uses a CAN interface and has a node number other
					// than -1. Otherwise only the name and baud rate are shown.
					if (MainFrame.instance.Active is IUseCanInterface && ((IUseCanInterface)MainFrame.instance.Active).NodeNumber != -1)
					{
						string baudRate = string.Empty;
						if (canInterface.Active.BaudRate != null) baudRate = canInterface.Active.BaudRate.Name;
						string passive = "";
						if (canInterface.Active.Passive) passive = " (Passive)";
						panels[(int)Panel.Interface].Text = string.Format(RM.GetString("CanInterfaceStatus"), this.canInterface.Active.Name, passive, baudRate, ((IUseCanInterface)MainFrame.instance.Active).NodeNumber);
					}
					else
						panels[(int)Panel.Interface].Text = string.Format("{0} @ {1}", canInterface.Active.Name, canInterface.Active?.BaudRate?.Name);

					var bl = ci.GetStatus();
					if (bl.Length > 0) panels[(int)Panel.BusLoad].Text = bl[0].Value;

					UpdateStatusLed();
				}
			}
			catch (Exception) { }
		}

		private void OnTimer(object sender, EventArgs e)
		{
			try
			{
				// The timer is stopped during the work and restarted in finally, so the next
				// second is counted from the end of this tick, even after a swallowed exception.
				timer.Stop();

				var ci = canInterface.Active;
				if (!ci.Online)
				{
					if (panels[(int)Panel.Interface].Icon != grayLed) panels[(int)Panel.Interface].Icon = grayLed;
					panels[(int)Panel.Interface].Text = RM.GetString("offline");
					panels[(int)Panel.BusLoad].Text = string.Empty;
					busLoadGraphPanel.Add(0);
					Invalidate();
				}
				else
				{
					var bl = ci.GetStatus();
					if (bl.Length > 0)
					{
						panels[(int)Panel.BusLoad].Text = bl[0].Value;
						// For a value such as "37%", trimming trailing percent signs gives 37;
						// text that does not parse records 0 instead.
						try
						{
							// Try to get the bus load percent and add to graph
							busLoadGraphPanel.Add(int.Parse(bl[0].Value.TrimEnd(new char[] { '%' })));
						}
						catch
						{
							busLoadGraphPanel.Add(0);
						}
					}
					else
						busLoadGraphPanel.Add(0);

					UpdateStatusLed();

					Invalidate();
				}
			}
			catch (Exception) { }
			finally { timer.Start(); }
		}

		class BusLoadGraphPanel : StatusBarPanel
		{
			private ActiveCanInterface canInterface;
			public ActiveCanInterface CanInterface
			{
				set
				{
					canInterface = value;
				}
			}

			private Pen borderLinePen = Pens.LightSteelBlue;
			private Pen darkLinePen = Pens.DarkBlue;
			private Pen fillLinePen = Pens.LightBlue;
			private List<int> LoadBuffer = new List<int>(100);

			public BusLoadGraphPanel()
			{
				this.Style = StatusBarPanelStyle.OwnerDraw;
			}

			public void Add(int value)
			{
				// Removal happens only above 100 entries, so the buffer holds at most 101 samples:
				// at 101, one is dropped before the new one is added.
				if (LoadBuffer.Count > 100)
				{
					LoadBuffer.RemoveAt(0);
				}

				LoadBuffer.Add(value);
			}

			public void DrawItem(object sender, StatusBarDrawItemEventArgs e)
			{
				Graphics g = e.Graphics;

				// Only the newest samples that fit the panel width are drawn, right-aligned so the
				// latest is at the right edge.
				int length = Math.Min(LoadBuffer.Count, e.Bounds.Width);
				int start = LoadBuffer.Count - length;
				var end = new int[length];

				for (int i = 0; i < length; i++)
				{
					int value = 0;
					// For a height of 20, load 50 gives 1 + min(18, 19*50/100 = 9) = 10, and load
					// 100 gives 19. Any load above 100 is also capped at 19. Zero or negative load
					// gives 0, so its line ends one pixel above Bottom.
					if (LoadBuffer[start + i] > 0)
						value = 1 + Math.Min(e.Bounds.Height - 2, ((e.Bounds.Height - 1) * LoadBuffer[start + i]) / 100);

					end[i] = e.Bounds.Bottom - value - 1;
				}

				e.DrawBackground();
				g.DrawRectangle(borderLinePen, e.Bounds);

				int x = e.Bounds.Right - length;
				int y = e.Bounds.Bottom;

				// The light fill runs from the bottom edge up to each sample's level.
				for (int i = 0; i < length; i++)
				{
					g.DrawLine(fillLinePen, x, y, x, end[i]);
					x++;
				}

				// A second pass draws a two-pixel dark cap at each level, so the outline stays
				// visible over the fill.
				x = e.Bounds.Right - length;
				for (int i = 0; i < length; i++)
				{
					g.DrawLine(darkLinePen, x, end[i] + 1, x, end[i]);
					x++;
				}
			}
		}

		private InterfaceStatusPanel interfaceStatusPanel;
		class InterfaceStatusPanel : StatusBarPanel
		{
			public InterfaceStatusPanel()
			{
				this.Style = StatusBarPanelStyle.OwnerDraw;
			}


			public void DrawItem(object sender, StatusBarDrawItemEventArgs e)
			{
				// The background turns orange whenever the text contains passive in any letter
				// case, such as the suffix Application_Idle passes for a passive interface.
				e.Graphics.FillRectangle(e.Panel.Text.ToUpper().Contains("PASSIVE") ? Brushes.Orange : SystemBrushes.Control, e.Bounds);

				StringFormat format = new StringFormat();
				format.LineAlignment = StringAlignment.Center;
				format.Alignment = StringAlignment.Far;

				RectangleF bounds = new RectangleF(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);

				if (e.Panel.Icon != null)
				{
					e.Graphics.DrawIcon(e.Panel.Icon, (int)bounds.X, (int)bounds.Y);
				}

				e.Graphics.DrawString(e.Panel.Text, e.Panel.Parent.Font, Brushes.Black, bounds, format);
			}
		}

		private void UpdateStatusLed()
		{
			Icon newIcon = greenLed;

			string toolTip;
			var status = canInterface.Active.GetWarningLevel(out toolTip);
			switch (status)
			{
				case WarningLevel.None:
					newIcon = greenLed;
					break;
				case WarningLevel.Warning:
					newIcon = orangeLed;
					break;
				case WarningLevel.Fatal:
					newIcon = redLed;
					break;
			}

			// Icon and tooltip are assigned only when they change, since this runs on every idle
			// pass and every timer tick.
			if (panels[(int)Panel.Interface].Icon != newIcon)
				panels[(int)Panel.Interface].Icon = newIcon;

			if (panels[(int)Panel.Interface].ToolTipText != toolTip)
				panels[(int)Panel.Interface].ToolTipText = toolTip;
		}


		/// <summary>
		/// StatusBar raises one DrawItem event for all owner-drawn panels; this routes it to the
		/// panel that draws itself.
		/// </summary>
		public void OnDrawItem(object sender, StatusBarDrawItemEventArgs e)
		{
			if (e.Panel == busLoadGraphPanel)
			{
				busLoadGraphPanel.DrawItem(sender, e);
			}
			else if (e.Panel == interfaceStatusPanel)
			{
				interfaceStatusPanel.DrawItem(sender, e);
			}
		}


		protected override void OnPanelClick(StatusBarPanelClickEventArgs e)
		{
			base.OnPanelClick(e);

			// A right click on any panel opens the menu; reset is enabled only while the interface
			// reports a warning or fatal level.
			if (e.Button == MouseButtons.Right)
			{
				string toolTip;
				var status = canInterface.Active.GetWarningLevel(out toolTip);

				ToolStripMenuItem canReset = new ToolStripMenuItem(RM.GetString("menu.interface.reset_long"));
				canReset.Tag = "Reset";
				canReset.Image = MainFrame.Images.Images[32];
				canReset.Click += OnInterfaceReset;

				ToolStripMenuItem canSetTime = new ToolStripMenuItem(RM.GetString("menu.interface.setTime"));
				canSetTime.Tag = "SetTime";
				canSetTime.Image = MainFrame.Images.Images[18];
				canSetTime.Click += OnInterfaceSetTime;

				if (status == WarningLevel.Warning || status == WarningLevel.Fatal)
					canReset.Enabled = true;
				else
					canReset.Enabled = false;

				ContextMenuStrip cms = new ContextMenuStrip();
				cms.Items.Add(canReset);
				cms.Items.Add(canSetTime);

				cms.Show(PointToScreen(new System.Drawing.Point(e.X, e.Y)));
			}
		}

		/// <summary>
		/// Reset CAN Interface
		/// </summary>
		public void OnInterfaceReset(object sender, EventArgs e)
		{
			// Acts on the interface manager's active interface, not the canInterface field, and
			// does nothing when none is active; failures are reported in a message box.
			try
			{
				// Try to Reset Can Interface
				if (CanInterfaceManager.Instance.Active == null) return;
                CanInterfaceManager.Instance.Active.Reset();
            }
			catch (Exception ex)
			{
				MessageBox.Show(string.Format(RM.GetString("mb.canResetFailed"), ex.Message));
			}
        }

        /// <summary>
        /// Set time of CAN Interface
        /// </summary>
        public void OnInterfaceSetTime(object sender, EventArgs e)
        {
            try
            {
                // Try to Set Time of Can Interface
                if (CanInterfaceManager.Instance.Active == null)
                {
                    return;
                }
                // Setting the time is offered for every interface, but it only happens for those
                // implementing ICanInterfaceSettings, which receive local time.
                var canInterfaceSettings = CanInterfaceManager.Instance.Active as ICanInterfaceSettings;
                if (canInterfaceSettings == null)
                {
                    return;
                }
                canInterfaceSettings.SetCurrentTime(DateTime.Now);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(RM.GetString("mb.canSetTimeFailed"), ex.Message));
            }
        }
    }
}
