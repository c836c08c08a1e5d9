/*
 * Shows a registration challenge code and collects a 25-character activation key, typed as five
 * blocks of five characters. Init builds the challenge from the user, company and serial via
 * BitTiming and displays it. Each block's TextChanged handler runs CheckTextBox, which upper-cases
 * the entry and checks the block's last character against BitTiming's checksum of its first four;
 * when they match, it unlocks and focuses the next block. Callers read Complete to learn whether
 * all blocks pass, then take HardwareID and Key.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace SysaTix
{
	public class ActivatePanel : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label registerInfoLabel;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.TextBox textBox2;
		private System.Windows.Forms.TextBox textBox3;
		private System.Windows.Forms.TextBox textBox4;
		private System.Windows.Forms.TextBox textBox5;
		private System.Windows.Forms.Label label2;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Holds the challenge from the last Init call; it stays empty until an Init call gets past
		/// the serial check.
		/// </summary>
		private string hardwareID = string.Empty;
		private Color errorColor = Color.Red;
		private Color disabledColor = SystemColors.Control;
		private Color enabledColor = SystemColors.Window;

		private string userName;
		private string companyName;
		private string serialNumber;

		public string HardwareID {get{return hardwareID;} }
		/// <summary>
		/// Includes each block's checksum character, so a full key is 25 characters, the length
		/// CheckAuth requires.
		/// </summary>
		public string Key {get {return textBox1.Text + textBox2.Text + textBox3.Text
			+ textBox4.Text + textBox5.Text; } }
		
		public ActivatePanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		public bool Complete
		{
			get
			{
				// Length is tested before each Substring, so a short block yields false instead of
				// throwing.
				return ( textBox1.Text.Length == 5 && 
					BitTiming.CreateChecksum(textBox1.Text.Substring(0, 4)) == textBox1.Text[4] && 
					textBox2.Text.Length == 5 && 
					BitTiming.CreateChecksum(textBox2.Text.Substring(0, 4)) == textBox2.Text[4] && 
					textBox3.Text.Length == 5 && 
					BitTiming.CreateChecksum(textBox3.Text.Substring(0, 4)) == textBox3.Text[4] && 
					textBox4.Text.Length == 5 && 
					BitTiming.CreateChecksum(textBox4.Text.Substring(0, 4)) == textBox4.Text[4] && 
					textBox5.Text.Length == 5 && 
					BitTiming.CreateChecksum(textBox5.Text.Substring(0, 4)) == textBox5.Text[4]
					);
			}
		}

		/// <summary>
		/// userName and companyName must not be null, since Trim is called on them. Returns false
		/// for an invalid serial and leaves the previous HardwareID in place; on success the boxes
		/// are cleared and only the first is editable.
		/// </summary>
		public bool Init(string userName, string companyName, string serialNumber)
		{
			userName = userName.Trim();
			companyName = companyName.Trim();
			this.userName = userName;
			this.companyName = companyName;
			this.serialNumber = serialNumber;

			int serial = BitTiming.Serial(serialNumber);

			if(serial == -1) 
				return false;

			string sidCode;
			hardwareID = sidCode = BitTiming.GenerateChallenge(
				userName, companyName, serial, DateTime.Now);

			if(sidCode.Length != 25)
				return false;

			registerInfoLabel.Text = userName + Environment.NewLine 
				+ companyName + Environment.NewLine 
				+ sidCode.Substring( 0, 5) + " - " 
				+ sidCode.Substring( 5, 5) + " - " 
				+ sidCode.Substring(10, 5) + " - " 
				+ sidCode.Substring(15, 5) + " - " 
				+ sidCode.Substring(20, 5);

			// Clearing the text fires each TextChanged handler, which paints its box with
			// enabledColor; that is why the colours and Enabled flags are set afterwards.
			textBox5.Text = textBox4.Text = textBox3.Text = 
				textBox2.Text = textBox1.Text = string.Empty;
			textBox1.BackColor = SystemColors.Window;
			textBox5.BackColor = textBox4.BackColor = 
				textBox3.BackColor = textBox2.BackColor = disabledColor;
			textBox5.Enabled = textBox4.Enabled = 
				textBox3.Enabled = textBox2.Enabled = false;
			return true;
		}

		/// <summary>
		/// Puts the caret in the first block whenever the panel is shown.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			if(this.Visible)
				textBox1.Focus();
			base.OnVisibleChanged (e);
		}
	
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label2 = new System.Windows.Forms.Label();
			this.textBox5 = new System.Windows.Forms.TextBox();
			this.textBox4 = new System.Windows.Forms.TextBox();
			this.textBox3 = new System.Windows.Forms.TextBox();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.registerInfoLabel = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.label1.Location = new System.Drawing.Point(16, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(344, 32);
			this.label1.TabIndex = 0;
			this.label1.Text = "Call SelveRel-Support at ++00 / (0) 5555 / 0100-0 and tell us the" + 
				" following Information:";
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.textBox5);
			this.groupBox1.Controls.Add(this.textBox4);
			this.groupBox1.Controls.Add(this.textBox3);
			this.groupBox1.Controls.Add(this.textBox2);
			this.groupBox1.Controls.Add(this.textBox1);
			this.groupBox1.Controls.Add(this.registerInfoLabel);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(0, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(376, 176);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Activate";
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.label2.Location = new System.Drawing.Point(40, 120);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(272, 23);
			this.label2.TabIndex = 6;
			this.label2.Text = "Enter activation key:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// textBox5
			// 
			this.textBox5.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.textBox5.Enabled = false;
			this.textBox5.Location = new System.Drawing.Point(264, 144);
			this.textBox5.MaxLength = 5;
			this.textBox5.Name = "textBox5";
			this.textBox5.Size = new System.Drawing.Size(48, 20);
			this.textBox5.TabIndex = 5;
			this.textBox5.TextChanged += new System.EventHandler(this.textBox5_TextChanged);
			// 
			// textBox4
			// 
			this.textBox4.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.textBox4.Enabled = false;
			this.textBox4.Location = new System.Drawing.Point(208, 144);
			this.textBox4.MaxLength = 5;
			this.textBox4.Name = "textBox4";
			this.textBox4.Size = new System.Drawing.Size(48, 20);
			this.textBox4.TabIndex = 4;
			this.textBox4.TextChanged += new System.EventHandler(this.textBox4_TextChanged);
			// 
			// textBox3
			// 
			this.textBox3.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.textBox3.Enabled = false;
			this.textBox3.Location = new System.Drawing.Point(152, 144);
			this.textBox3.MaxLength = 5;
			this.textBox3.Name = "textBox3";
			this.textBox3.Size = new System.Drawing.Size(48, 20);
			this.textBox3.TabIndex = 3;
			this.textBox3.TextChanged += new System.EventHandler(this.textBox3_TextChanged);
			// 
			// textBox2
			// 
			this.textBox2.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.textBox2.Enabled = false;
			this.textBox2.Location = new System.Drawing.Point(96, 144);
			this.textBox2.MaxLength = 5;
			this.textBox2.Name = "textBox2";
			this.textBox2.Size = new System.Drawing.Size(48, 20);
			this.textBox2.TabIndex = 2;
			this.textBox2.TextChanged += new System.EventHandler(this.textBox2_TextChanged);
			// 
			// textBox1
			// 
			this.textBox1.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.textBox1.Location = new System.Drawing.Point(40, 144);
			this.textBox1.MaxLength = 5;
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(48, 20);
			this.textBox1.TabIndex = 1;
			this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
			// 
			// registerInfoLabel
			// 
			this.registerInfoLabel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.registerInfoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.registerInfoLabel.Location = new System.Drawing.Point(16, 64);
			this.registerInfoLabel.Name = "registerInfoLabel";
			this.registerInfoLabel.Size = new System.Drawing.Size(344, 56);
			this.registerInfoLabel.TabIndex = 0;
			this.registerInfoLabel.Text = "label2";
			// 
			// ActivatePanel
			// 
			this.Controls.Add(this.label1);
			this.Controls.Add(this.groupBox1);
			this.Name = "ActivatePanel";
			this.Size = new System.Drawing.Size(376, 176);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Each handler checks its own box and unlocks the box after it.
		/// </summary>
		private void textBox1_TextChanged(object sender, System.EventArgs e)
		{
			CheckTextBox(textBox1, textBox2);
		}

		private void textBox2_TextChanged(object sender, System.EventArgs e)
		{
			CheckTextBox(textBox2, textBox3);
		}

		private void textBox3_TextChanged(object sender, System.EventArgs e)
		{
			CheckTextBox(textBox3, textBox4);
		}

		private void textBox4_TextChanged(object sender, System.EventArgs e)
		{
			CheckTextBox(textBox4, textBox5);
		}

		private void textBox5_TextChanged(object sender, System.EventArgs e)
		{
			CheckTextBox(textBox5, null);
		}

		private void CheckTextBox(TextBox current, TextBox next)
		{
			// Rewriting Text raises TextChanged again, so the normalized text is then checked by
			// the else branch. Upper-casing matters because checksum symbols are digits and
			// capitals; CreateChecksum lower-cases its input, so the first four characters hash
			// the same either way.
			if(current.Text != current.Text.Trim().ToUpper())
			{
				// Setting Text moves the caret, so its position is saved here and restored after.
				int selStart = current.SelectionStart;
				current.Text = current.Text.Trim().ToUpper();
				current.Select(selStart, 0);
			}
			else
			{
				string text = current.Text;

				if(text.Length != 5)
				{
					current.BackColor = enabledColor;
				}
				else if(BitTiming.CreateChecksum(text.Substring(0,4)) != text[4])
				{
					// Example: for the entry ABCDE, the checksum of ABCD must equal E.
					current.BackColor = errorColor;
				}
				else
				{
					// The last box passes null, so a valid final block changes nothing here;
					// Complete reports it.
					if(next != null)
					{
						next.Enabled = true;
						next.BackColor = enabledColor;
						next.Focus ();
					}
				}
			}
		}
	
	}
}
