using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using SelveRel.Tools.EventHandling;
using SelveRel.Visuals;
using Eds.CODB;
using Eds.ObjDir;
using ControlsBase;

namespace SysaTix.ObjDir
{
	/// <summary>
	/// Summary description for GenerateOutputForm.
	/// </summary>
	public class GenerateOutputForm : BaseForm
	{
		public event EventHandler<TextEventArgs> LogMessage;
		public event EventHandler<EventArgs> WritingFinished;
		public event EventHandler<EventArgs> StepProgressed;
		public event EventHandler<EventArgs> GenerationCancelled;


		/// <summary>
		/// Four steps, the EDS, the HTML documentation, the C header and the C table; it sets the
		/// progress bar maximum, so each OnStepProgressed must match a step.
		/// </summary>
		public int Steps { get { return 4; } }

		private string edsFileName;
		private int idxStart;
		private int idxEnd;
		private MessageWindowInvoker	messageWindowInvoker;
        private Eds.ObjDir.ObjectDirectory directory;
		private Eds.CODB.Codb codb;


		/// <summary>
		/// Volatile because the UI thread sets these flags and the pool thread reads them.
		/// </summary>
		private volatile bool breakGeneration;
		private volatile bool creationRunning;

		private System.Windows.Forms.Button buttonClose;
		private System.Windows.Forms.ProgressBar progressOutput;
		private System.Windows.Forms.TextBox tbLog;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public GenerateOutputForm( ObjectDirectory directory, Eds.CODB.Codb codb, IMessageWindow messageWindow, 
									string edsFileName, int idxStart, int idxEnd )
		{
			InitializeComponent();
			Text = RM.GetString( "menu.eds.GenerateOutputFiles" ).Replace( "&", string.Empty );
			this.directory = directory;
			this.codb = codb;
			this.messageWindowInvoker = new MessageWindowInvoker( messageWindow );
			this.edsFileName = edsFileName;
			this.idxStart = idxStart;
			this.idxEnd = idxEnd;
			
			LogMessage += new EventHandler<TextEventArgs>(GenerateOutputForm_LogMessage);
			StepProgressed += new EventHandler<EventArgs>(GenerateOutputForm_StepProgressed);
			WritingFinished += new EventHandler<EventArgs>(GenerateOutputForm_WritingFinished);
			GenerationCancelled += new EventHandler<EventArgs>(GenerateOutputForm_GenerationCancelled);

			progressOutput.Maximum = Steps;
			progressOutput.Value = 0;

			// Writing starts from the constructor, before the form is shown.
			StartWriting();
		}


		/// <summary>
		/// Starts the thread that writes the output file
		/// </summary>
		/// <returns>true, if generate process is started, false if not.</returns>
		private bool StartWriting()
		{
			if( !creationRunning )
			{
				Cursor = Cursors.WaitCursor;
				// Returns right away; the work runs on a thread-pool thread, so every UI change
				// from it goes through the event helpers.
				return ThreadPool.QueueUserWorkItem( new WaitCallback( CreateFilesProc ), null );
			}
			return false;
		}


		private void CreateFilesProc( object state )
		{
			ObjectDirectory range = null;
			try
			{
				// Set on the worker, so until the thread starts a Close click closes the form
				// directly instead of asking to cancel.
				creationRunning = true;

				// A cancel request that arrives before the write is honoured here; once Write
				// starts it runs to the end.
				if ( breakGeneration )
				{
					messageWindowInvoker.Print( string.Empty, -1, -1, RM.GetString( "msg.exportCancelled" ) );
					OnGenerationCancelled();
					return;
				}

				messageWindowInvoker.ClearAllMessages();
				OnLogMessage( string.Format( RM.GetString( "msg.writingFile" ), edsFileName ) );
				messageWindowInvoker.Print( "", -1, -1, string.Format( RM.GetString( "msg.writingFile" ), edsFileName ) );

				// Every output file holds the objects of the index range.
				range = RangeDirectory();
				EdsWriter edsWriter = new EdsWriter();
                edsWriter.Write(edsFileName, range, codb, true);

                OnStepProgressed();

                // A cancel during the write is seen only after the file has been written, so the
                // file is left in place.
                if ( breakGeneration )
				{
					messageWindowInvoker.Print( string.Empty, -1, -1, RM.GetString( "msg.exportCancelled" ) );
					OnLogMessage( string.Format( RM.GetString( "msg.exportCancelled" ), edsFileName ) );
					OnGenerationCancelled();
					return;
				}

				// The HTML documentation, the C header and the C table go beside the EDS, each
				// with its own extension.
				if ( !WriteOutput( ".html", file => new HTMLdocWriter.HTMLdocWriter( messageWindowInvoker ).Write( file, range, codb ) )
					|| !WriteOutput( ".h", file => new HeaderWriter.HeaderWriter( messageWindowInvoker ).Write( file, range, codb ) )
					|| !WriteOutput( ".c", file => new SelveRelODConverter.Writer( messageWindowInvoker ).Write( file, range, codb, idxStart, idxEnd ) ) )
				{
					messageWindowInvoker.Print( string.Empty, -1, -1, RM.GetString( "msg.exportCancelled" ) );
					OnGenerationCancelled();
					return;
				}
				messageWindowInvoker.Print( string.Empty, -1, -1, RM.GetString( "msg.exportComplete" ) );
			}
			catch( Exception ex )
			{
				OnLogMessage("Error while creating output files. Detailed message: " + ex.Message );			
			}
			finally
			{
				// The range's list lets go of the objects it watched for index changes.
				if ( range != null )
					range.Objects.Clear();
				// Always signals finish, even after cancel or error, so the button is always
				// re-enabled and the cursor reset.
				OnWritingFinished();
			}
		}

		/// <summary>
		/// The directory with only the objects from idxStart to idxEnd (inclusive).
		/// </summary>
		private ObjectDirectory RangeDirectory()
		{
			SortedObjectInfoCollection objects = new SortedObjectInfoCollection();
			foreach ( ObjectInfo objectInfo in directory.Objects )
				if ( objectInfo.ObjectID >= idxStart && objectInfo.ObjectID <= idxEnd )
					objects.Add( objectInfo );
			return new ObjectDirectory( directory.FileInfo, directory.DeviceInfo, directory.DummyUsageInfo, objects, directory.UnknownSections );
		}

		/// <summary>
		/// Writes one output file, named like the EDS with the extension; false, writing nothing,
		/// when the generation was cancelled.
		/// </summary>
		private bool WriteOutput( string extension, Action<string> write )
		{
			if ( breakGeneration )
				return false;
			string file = Path.ChangeExtension( edsFileName, extension );
			OnLogMessage( string.Format( RM.GetString( "msg.writingFile" ), file ) );
			messageWindowInvoker.Print( "", -1, -1, string.Format( RM.GetString( "msg.writingFile" ), file ) );
			write( file );
			OnStepProgressed();
			return true;
		}


		/// <summary>
		/// Add the message to the TextBox
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void GenerateOutputForm_LogMessage(object sender, TextEventArgs e)
		{
			tbLog.Text += e.Text;
			tbLog.Text += "\r\n";
		}

		/// <summary>
		/// Inrement ProgressBar
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void GenerateOutputForm_StepProgressed(object sender, EventArgs e)
		{
			// One increment per step; a second increment with Steps at 1 would go past Maximum and
			// throw.
			progressOutput.Value++;
			progressOutput.Invalidate();
		}

		private void GenerateOutputForm_WritingFinished(object sender, EventArgs e)
		{
			buttonClose.Text = "Close";
			buttonClose.Enabled = true;
			// Clearing the flag here lets the next Close click close the form.
			creationRunning = false;
			Cursor = Cursors.Arrow;
		}

		private void GenerateOutputForm_GenerationCancelled(object sender, EventArgs e)
		{
			buttonClose.Text = "Close";
			buttonClose.Enabled = true;
			creationRunning = false;
			Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// Interrupts the generation and close the form
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void buttonClose_Click(object sender, EventArgs e)
		{
			// close only if creation thread has finished
			if( !creationRunning )
			{
				Close();
			}
			else
			{
				// Only asks the worker to stop; the form stays open until the worker reports
				// finished or cancelled.
				breakGeneration = true;
				buttonClose.Text = "Waiting";
				buttonClose.Enabled = false;
			}
		}

		#region Invoker methods
		/// <summary>
		/// Signals all subscribers about the LogMessage in the background
		/// waiting until all subscribers have finished their event
		/// </summary>
		protected virtual void OnLogMessage( string text )
		{
			TextEventArgs e = new TextEventArgs( text );
			// Going through the event helper keeps the handlers, which touch controls, off the
			// worker thread.
			EventHelpers<TextEventArgs>.SignalEventAsync( LogMessage, this, e );
		}

		/// <summary>
		/// Signals all subscribers about the expired event WritingFinished inthe background
		/// waiting until all subscribers have finished their event
		/// </summary>
		protected virtual void OnWritingFinished()
		{
			EventHelpers<EventArgs>.SignalEventAsync( WritingFinished, this );
		}

		/// <summary>
		/// Signals all subscribers about the expired event StepProgressed in the background
		/// waiting until all subscribers have finished their event
		/// </summary>
		protected virtual void OnStepProgressed()
		{
			EventHelpers<EventArgs>.SignalEventAsync( StepProgressed, this );
		}

		/// <summary>
		/// Signals all subscribers about the expired event GenerationCancelled in the background
		/// waiting until all subscribers have finished their event
		/// </summary>
		protected virtual void OnGenerationCancelled()
		{
			EventHelpers<EventArgs>.SignalEventAsync( GenerationCancelled, this );
		}
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( GenerateOutputForm ) );
			this.buttonClose = new System.Windows.Forms.Button();
			this.progressOutput = new System.Windows.Forms.ProgressBar();
			this.tbLog = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.buttonClose.Location = new System.Drawing.Point( 530, 102 );
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size( 75, 23 );
			this.buttonClose.TabIndex = 0;
			this.buttonClose.Text = "Cancel";
			this.buttonClose.UseVisualStyleBackColor = true;
			this.buttonClose.Click += new System.EventHandler( this.buttonClose_Click );
			// 
			// progressOutput
			// 
			this.progressOutput.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left )
			| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.progressOutput.Location = new System.Drawing.Point( 12, 102 );
			this.progressOutput.Name = "progressOutput";
			this.progressOutput.Size = new System.Drawing.Size( 512, 23 );
			this.progressOutput.TabIndex = 1;
			// 
			// tbLog
			// 
			this.tbLog.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
			| System.Windows.Forms.AnchorStyles.Left )
			| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.tbLog.Location = new System.Drawing.Point( 12, 12 );
			this.tbLog.Multiline = true;
			this.tbLog.Name = "tbLog";
			this.tbLog.ReadOnly = true;
			this.tbLog.Size = new System.Drawing.Size( 593, 84 );
			this.tbLog.TabIndex = 2;
			this.tbLog.TabStop = false;
			this.tbLog.WordWrap = false;
			// 
			// GenerateOutputForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 617, 137 );
			this.Controls.Add( this.tbLog );
			this.Controls.Add( this.progressOutput );
			this.Controls.Add( this.buttonClose );
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GenerateOutputForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "GenerateOutputForm";
			this.ResumeLayout( false );
			this.PerformLayout();

		}
		#endregion

	}

	/// <summary>
	/// Extension to the default message window that opens EDS-text files
	/// by calling back the main frame
	/// </summary>
	public class DorveVikMessageWindow : MessageWindow
	{
		public DorveVikMessageWindow( IDocumentContainer documents ) :
			base( documents )
		{
		}

		protected override IDocument GetClosedDocument( string file )
		{
			// A message's file that is not open is opened as EDS text through the main frame.
			return MainFrame.instance.OpenDeviceNetEdsText( file );
		}

		protected override void ActivateDocument( IDocument document )
		{
			MainFrame.instance.Activate( document );
		}
	}

}
