/*
 * Edits the log dump settings: the file naming pattern, the packet counts before and after a
 * trigger, the output directory and the timeout for missing packets. Init only keeps the settings
 * object. The Load handler copies its values into the fields and wires focus handlers on the
 * naming box, and Apply copies the fields back. The naming box is a rich text box so recognised
 * date and time placeholders can be coloured green while it is not focused, then turned back to
 * black while it is edited. Two buttons fill in the standard naming pattern and pick the directory
 * through a folder browser.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using ApplicationSettings;
using ApplicationSettings.Options;

namespace SysaTix.Options
{
	/// <summary>
	/// logdump settings panel
	/// </summary>
	public class LogDumpPanel : System.Windows.Forms.UserControl, IOptionsDlgPanel
	{
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button buttonDirectory;
        /// <summary>
        /// This is a RichTextBox rather than a TextBox because HilightNamingConvText colours single
        /// ranges through SelectionColor.
        /// </summary>
        private System.Windows.Forms.RichTextBox logDumpNamingConv;
        private System.Windows.Forms.TextBox logDumpDescription;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox logDumpNoOfPackets;
        private System.Windows.Forms.TextBox logDumpDirectory;
        private System.Windows.Forms.Label label4;
        private GroupBox groupBox1;
        private TextBox tbTimeout;
        private Label label5;
        private Label label2;
        private Label label6;
        private TextBox noOfPacketsAfter;
        private Button buttonSetStandardLogDumpNaming;
        private ToolTip toolTip1;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// standard constructor
        /// </summary>
		public LogDumpPanel()
		{
            InitializeComponent();

            // The tooltip shows the same static pattern that ButtonSetStandardLogDumpNaming_Click
            // writes into the naming box.
            toolTip1.SetToolTip(this.buttonSetStandardLogDumpNaming, "set standard naming convention: " + ApplicationSettings.Settings.StandardLogDumpNamingConv);
        }

        /// <summary>
        /// This relies on Init having run before Load. Without settings, the fields stay empty and
        /// the focus handlers are never attached.
        /// </summary>
        private void LogDumpPanel_Load(object sender, System.EventArgs e)
        {
            // Legend of the placeholders. It lists the same keywords that HilightNamingConvText
            // recognises, so the two must change together.
            logDumpDescription.Text="YYYY"+"\t"+"year"
                +"\r\nMM"+"\t"+"month"
                +"\r\nDD"+"\t"+"day"
                +"\r\nhh"+"\t"+"hour"
                +"\r\nmm"+"\t"+"minute"
                +"\r\nss"+"\t"+"second"
                +"\r\nuuu"+"\t"+"millisecond";

            if (settings!=null)
            {
                logDumpNamingConv.Text=settings.logDumpNamingConv;
                // Colouring is applied when the box loses focus and cleared when it gains focus,
                // so editing always happens in plain black text.
                logDumpNamingConv.LostFocus+=new System.EventHandler(logDumpNamingConv_LostFocus);
                logDumpNamingConv.GotFocus+=new System.EventHandler(logDumpNamingConv_GotFocus);
                // The stored counts are converted in base 10, so 500 shows as "500".
                logDumpNoOfPackets.Text=System.Convert.ToString(settings.logDumpNoOfPackets,10);
                noOfPacketsAfter.Text = System.Convert.ToString(settings.NoOfPacketsToLogAfterTrigger, 10);
                logDumpDirectory.Text=settings.logDumpDirectory;
                tbTimeout.Text = settings.LogDumpTimeoutValue.ToString();
                // This applies the initial highlighting to the loaded naming convention without
                // waiting for a focus change.
                logDumpNamingConv_LostFocus(this, new System.EventArgs());
            }
        }

        #region Part of IOptionsDlgPanel

        /// <summary>
        /// remember settings instance
        /// </summary>
        ApplicationSettings.Settings settings;

        /// <summary>
        /// Only the reference is stored here. The fields are filled later in the Load handler, so
        /// Init has to be called before the panel first loads.
        /// </summary>
        public void Init(Settings settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// Naming and directory are always copied, even when empty. A numeric field that does not
        /// parse leaves its previous setting unchanged.
        /// </summary>
        public void Apply()
        {
            // One scratch value serves all three TryParse calls. After a failed parse it holds 0
            // but is not written to the settings.
            int temp = 0;

            settings.logDumpNamingConv = logDumpNamingConv.Text;
            if (Int32.TryParse(logDumpNoOfPackets.Text, out temp) == true)
            {
                settings.logDumpNoOfPackets = temp;
            }
            if (Int32.TryParse(noOfPacketsAfter.Text, out temp) == true)
            {
                settings.NoOfPacketsToLogAfterTrigger = temp;
            }
            settings.logDumpDirectory = logDumpDirectory.Text;
            temp = 0;
            // For example, "250" stores 250 ms, while "250ms" fails to parse and keeps the old
            // timeout.
            if (Int32.TryParse(tbTimeout.Text, out temp) == true)
            {
                settings.LogDumpTimeoutValue = temp;
            }
        }

        #endregion

        /// <summary>
        /// Runs when the naming box loses focus and once from the Load handler.
        /// </summary>
        private void logDumpNamingConv_LostFocus(object sender, System.EventArgs e)
        {
            HilightNamingConvText();
        }

        /// <summary>
        /// Every substring is tested against the keyword list, which is quadratic in the text
        /// length. A match is coloured green only when its length equals the keyword's count.
        /// </summary>
        private void HilightNamingConvText()
        {
            // Empty text is skipped because there is nothing to colour.
            if (logDumpNamingConv.Text.Length>0)
            {
                // keywordlist contains keyword and count of characters, seperated by tabs
                string keywordlist="YYYY"+"\t"+"4"
                    +"\n"+"MM"+"\t"+"2"
                    +"\n"+"DD"+"\t"+"2"
                    +"\n"+"hh"+"\t"+"2"
                    +"\n"+"mm"+"\t"+"2"
                    +"\n"+"ss"+"\t"+"2"
                    +"\n"+"uuu"+"\t"+"3";
                // For example, "YY" is found in the list but its length 2 differs from the count
                // 4, so it stays black. "YYYY" and "MM" turn green. Empty substrings never match
                // because their length is 0.
                for (int start=0;start<=logDumpNamingConv.Text.Length;start++)
                {
                    // end goes up to Length so substrings ending at the last character are tested
                    // too. For "YYYY_MM", start 0 and end 4 yield "YYYY", and start 5 and end 7
                    // yield "MM".
                    for (int end=start;end<=logDumpNamingConv.Text.Length;end++)
                    {
                        string keyword=logDumpNamingConv.Text.Substring(start,end-start);
                        // The substring is searched anywhere in the list string. A fragment such
                        // as "Y" is found inside "YYYY" and then fails the length check against 4.
                        int pos=keywordlist.IndexOf(keyword);
                        // The tab search starts at the match, so for a match inside a keyword it
                        // finds the tab that ends that keyword's entry.
                        if (pos>=0 && keywordlist.IndexOf("\t",pos)>=0)
                        {
                            // The count is read as the single character after the tab, so each
                            // keyword length must be one digit.
                            string characterscounttext=keywordlist.Substring(keywordlist.IndexOf("\t",pos)+1,1);
                            int characterscount=System.Convert.ToInt32(characterscounttext,10);
                            if (keyword.Length==characterscount)
                            {
                                // This leaves the last match selected. GotFocus later selects
                                // everything and resets it to black.
                                logDumpNamingConv.Select(start,end-start);
                                logDumpNamingConv.SelectionColor=Color.Green;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets the whole text to black so the user edits plain text. Empty text is skipped.
        /// </summary>
        private void logDumpNamingConv_GotFocus(object sender, System.EventArgs e)
        {
            if (logDumpNamingConv.Text.Length>0)
            {
                logDumpNamingConv.SelectAll();
                logDumpNamingConv.SelectionColor=Color.Black;
            }
        }

        /// <summary>
        /// Opens a folder browser owned by this panel. Cancelling leaves the directory box
        /// unchanged.
        /// </summary>
        private void buttonDirectory_Click(object sender, System.EventArgs e)
        {
            FolderBrowserDialog dialog=new FolderBrowserDialog();
            dialog.Description=RM.GetString("option.chooseFolder");
            // The dialog opens at the current directory only when one is entered.
            if (logDumpDirectory.Text.Length>0)
            {
                dialog.SelectedPath=logDumpDirectory.Text;
            }

            if (dialog.ShowDialog(this)==DialogResult.OK)
            {
                logDumpDirectory.Text=dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Fills the naming box with the standard pattern.
        /// </summary>
        private void ButtonSetStandardLogDumpNaming_Click(object sender, System.EventArgs e)
        {
            // Confirmation is asked only when text would be lost, and No is the default button.
            if (logDumpNamingConv.Text.Length != 0)
            {
                if (MessageBox.Show("Overwrite current setting?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                {
                    return;
                }
            }
            // Setting Text from code does not pass through LostFocus, so the highlighting is
            // applied directly afterwards.
            this.logDumpNamingConv.Text = ApplicationSettings.Settings.StandardLogDumpNamingConv;
            HilightNamingConvText();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // components holds toolTip1, which InitializeComponent created with this container, so
            // disposing the container also disposes the tooltip.
            if( disposing )
            {
                if( components != null )
                    components.Dispose();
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
            this.components = new System.ComponentModel.Container();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.buttonSetStandardLogDumpNaming = new System.Windows.Forms.Button();
            this.buttonDirectory = new System.Windows.Forms.Button();
            this.logDumpNamingConv = new System.Windows.Forms.RichTextBox();
            this.logDumpDescription = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.noOfPacketsAfter = new System.Windows.Forms.TextBox();
            this.logDumpNoOfPackets = new System.Windows.Forms.TextBox();
            this.logDumpDirectory = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tbTimeout = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox3.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.buttonSetStandardLogDumpNaming);
            this.groupBox3.Controls.Add(this.buttonDirectory);
            this.groupBox3.Controls.Add(this.logDumpNamingConv);
            this.groupBox3.Controls.Add(this.logDumpDescription);
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Controls.Add(this.label6);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.noOfPacketsAfter);
            this.groupBox3.Controls.Add(this.logDumpNoOfPackets);
            this.groupBox3.Controls.Add(this.logDumpDirectory);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox3.Location = new System.Drawing.Point(8, 6);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(416, 162);
            this.groupBox3.TabIndex = 6;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Filter Log Dump";
            // 
            // buttonSetStandardLogDumpNaming
            // 
            this.buttonSetStandardLogDumpNaming.Location = new System.Drawing.Point(288, 23);
            this.buttonSetStandardLogDumpNaming.Name = "buttonSetStandardLogDumpNaming";
            this.buttonSetStandardLogDumpNaming.Size = new System.Drawing.Size(24, 20);
            this.buttonSetStandardLogDumpNaming.TabIndex = 5;
            this.buttonSetStandardLogDumpNaming.Text = "<-";
            this.buttonSetStandardLogDumpNaming.Click += new System.EventHandler(this.ButtonSetStandardLogDumpNaming_Click);
            // 
            // buttonDirectory
            // 
            this.buttonDirectory.Location = new System.Drawing.Point(288, 56);
            this.buttonDirectory.Name = "buttonDirectory";
            this.buttonDirectory.Size = new System.Drawing.Size(24, 20);
            this.buttonDirectory.TabIndex = 5;
            this.buttonDirectory.Text = "...";
            this.buttonDirectory.Click += new System.EventHandler(this.buttonDirectory_Click);
            // 
            // logDumpNamingConv
            // 
            this.logDumpNamingConv.DetectUrls = false;
            this.logDumpNamingConv.Location = new System.Drawing.Point(16, 24);
            this.logDumpNamingConv.Multiline = false;
            this.logDumpNamingConv.Name = "logDumpNamingConv";
            this.logDumpNamingConv.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
            this.logDumpNamingConv.Size = new System.Drawing.Size(272, 20);
            this.logDumpNamingConv.TabIndex = 4;
            this.logDumpNamingConv.Text = "";
            this.logDumpNamingConv.WordWrap = false;
            // 
            // logDumpDescription
            // 
            this.logDumpDescription.AcceptsReturn = true;
            this.logDumpDescription.AcceptsTab = true;
            this.logDumpDescription.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            this.logDumpDescription.BackColor = System.Drawing.SystemColors.Control;
            this.logDumpDescription.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.logDumpDescription.CausesValidation = false;
            this.logDumpDescription.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.logDumpDescription.Location = new System.Drawing.Point(16, 48);
            this.logDumpDescription.Multiline = true;
            this.logDumpDescription.Name = "logDumpDescription";
            this.logDumpDescription.ReadOnly = true;
            this.logDumpDescription.Size = new System.Drawing.Size(136, 92);
            this.logDumpDescription.TabIndex = 3;
            this.logDumpDescription.TabStop = false;
            this.logDumpDescription.Text = "dumpdescription";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(320, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 24);
            this.label1.TabIndex = 1;
            this.label1.Text = "Naming";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(318, 116);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(80, 26);
            this.label6.TabIndex = 1;
            this.label6.Text = "No of packets after trigger";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(320, 88);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(80, 24);
            this.label3.TabIndex = 1;
            this.label3.Text = "No of packets";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // noOfPacketsAfter
            // 
            this.noOfPacketsAfter.Location = new System.Drawing.Point(256, 114);
            this.noOfPacketsAfter.Name = "noOfPacketsAfter";
            this.noOfPacketsAfter.Size = new System.Drawing.Size(56, 20);
            this.noOfPacketsAfter.TabIndex = 0;
            // 
            // logDumpNoOfPackets
            // 
            this.logDumpNoOfPackets.Location = new System.Drawing.Point(256, 88);
            this.logDumpNoOfPackets.Name = "logDumpNoOfPackets";
            this.logDumpNoOfPackets.Size = new System.Drawing.Size(56, 20);
            this.logDumpNoOfPackets.TabIndex = 0;
            // 
            // logDumpDirectory
            // 
            this.logDumpDirectory.Location = new System.Drawing.Point(152, 56);
            this.logDumpDirectory.Name = "logDumpDirectory";
            this.logDumpDirectory.Size = new System.Drawing.Size(136, 20);
            this.logDumpDirectory.TabIndex = 0;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(320, 56);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(80, 24);
            this.label4.TabIndex = 1;
            this.label4.Text = "Directory";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tbTimeout);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Location = new System.Drawing.Point(8, 174);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(198, 45);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Log Dump when packets are missing";
            // 
            // tbTimeout
            // 
            this.tbTimeout.Location = new System.Drawing.Point(64, 19);
            this.tbTimeout.Name = "tbTimeout";
            this.tbTimeout.Size = new System.Drawing.Size(68, 20);
            this.tbTimeout.TabIndex = 8;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(138, 22);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(20, 13);
            this.label5.TabIndex = 8;
            this.label5.Text = "ms";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 22);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(45, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "Timeout";
            // 
            // LogDumpPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox3);
            this.Name = "LogDumpPanel";
            this.Size = new System.Drawing.Size(432, 296);
            this.Load += new System.EventHandler(this.LogDumpPanel_Load);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
