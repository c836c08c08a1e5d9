namespace SysaTix.ObjDir.SDOAccess
{
    using System;

    public class SDOWriteValue : System.Windows.Forms.Form
    {
        public class DataTypeNotSupported : Exception
        {
            public DataTypeNotSupported() : base("Unsupported datatype")
            {
            }
        }

        private System.Windows.Forms.Button OKButton;
        private System.Windows.Forms.Label  label1;
        private System.Windows.Forms.TextBox       decimalTextBox;
        private BraveNex.AsciiTextBox        asciiTextBox;
        private System.Windows.Forms.Label         label2;
        private System.Windows.Forms.Label         label3;
        private System.Windows.Forms.Label         lblLSB;
        private System.Windows.Forms.Label         lblMSB;

        private long  Min;
        private ulong Max;

        private string prevDecimalText = string.Empty;

        public byte[] Data;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.HelpProvider helpProvider1;
        private ControlsBase.MaskedEdit hexTextBox;
        private System.Windows.Forms.Button buttonToggleEndianVisu;
        private System.ComponentModel.Container components = null;
        private int Bytes = 0;
        private bool Signed = false;
        private bool floatNumber = false;

        private enum EditControl
        {
            None,
            Decimal,
            Hexadezimal,
            Ascii
        };
        private EditControl lastModified = EditControl.None;
   
        public SDOWriteValue(Eds.ObjDir.ObjectInfoBase.DataTypes dataType)
        {
            InitializeComponent();
            switch(dataType)
            {
            case Eds.ObjDir.ObjectInfoBase.DataTypes.BOOLEAN  :
                Min    = 0;
                Max    = 1;
                Bytes  = 1;
                Signed = false;
                break;
            case Eds.ObjDir.ObjectInfoBase.DataTypes.Integer8 :
                Min    = -0x80;
                Max    = 0x7F;
                Bytes  = 1;
                Signed = true;
                break;
            case Eds.ObjDir.ObjectInfoBase.DataTypes.Integer16:
                Min    = -0x8000;
                Max    = 0x7FFF;
                Bytes  = 2;
                Signed = true;
                break;
            case Eds.ObjDir.ObjectInfoBase.DataTypes.Integer24:
                Min    = -0x800000;
                Max    = 0x7FFFFF;
                Bytes  = 3;
                Signed = true;
                break;
            case Eds.ObjDir.ObjectInfoBase.DataTypes.Integer32:
                Min    = -0x80000000;
                Max    = 0x7FFFFFFF;
                Bytes  = 4;
                Signed = true;
                break;
            case Eds.ObjDir.ObjectInfoBase.DataTypes.Integer40:
                Min    = -0x8000000000;
                Max    = 0x7FFFFFFFFF;
                Bytes  = 5;
                Signed = true;
                break;
            case Eds.ObjDir.ObjectInfoBase.DataTypes.Integer48:
                Min    = -0x800000000000;
                Max    = 0x7FFFFFFFFFFF;
                Bytes  = 6;
                Signed = true;
                break;
            case Eds.ObjDir.ObjectInfoBase.DataTypes.Integer56:
                Min    = -0x80000000000000;
                Max    = 0x7FFFFFFFFFFFFF;
                Bytes  = 7;
                Signed = true;
                break;
            case Eds.ObjDir.ObjectInfoBase.DataTypes.Integer64:
                Min    = long.MinValue;
                Max    = long.MaxValue;
                Bytes  = 8;
                Signed = true;
                break;
            case Eds.ObjDir.ObjectInfoBase.DataTypes.Unsigned8 :
                Min    = 0;
                Max    = 0xFF;
                Bytes  = 1;
                Signed = false;
                break;
            case Eds.ObjDir.ObjectInfoBase.DataTypes.Unsigned16:
                Min    = 0;
                Max    = 0xFFFF;
                Bytes  = 2;
                Signed = false;
                break;
            case Eds.ObjDir.ObjectInfoBase.DataTypes.Unsigned24:
                Min    = 0;
                Max    = 0xFFFFFF;
                Bytes  = 3;
                Signed = false;
                break;
            case Eds.ObjDir.ObjectInfoBase.DataTypes.Unsigned32:
                Min    = 0;
                Max    = 0xFFFFFFFF;
                Bytes  = 4;
                Signed = false;
                break;
            case Eds.ObjDir.ObjectInfoBase.DataTypes.Unsigned40:
                Min    = 0;
                Max    = 0xFFFFFFFFFF;
                Bytes  = 5;
                Signed = false;
                break;
            case Eds.ObjDir.ObjectInfoBase.DataTypes.Unsigned48:
                Min    = 0;
                Max    = 0xFFFFFFFFFFFF;
                Bytes  = 6;
                Signed = false;
                break;
            case Eds.ObjDir.ObjectInfoBase.DataTypes.Unsigned56:
                Min    = 0;
                Max    = 0xFFFFFFFFFFFFFF;
                Bytes  = 7;
                Signed = false;
                break;
            case Eds.ObjDir.ObjectInfoBase.DataTypes.Unsigned64:
                Min    = 0;
                Max    = ulong.MaxValue;
                Bytes  = 8;
                Signed = false;
                break;
            case Eds.ObjDir.ObjectInfoBase.DataTypes.REAL32    :
                Bytes  = 4;
                Signed = true;
                floatNumber = true;
                break;
            case Eds.ObjDir.ObjectInfoBase.DataTypes.REAL64    :
                Bytes  = 8;
                Signed = true;
                floatNumber = true;
                break;
            default:
                throw new DataTypeNotSupported();
            }
            Data = new byte[Bytes];
            string hexMask = string.Empty;
            for(int i = 0; i < Bytes; i++) 
            {
                if(hexMask != string.Empty) hexMask+=" ";
                hexMask += "XX";
            }
            this.hexTextBox.InputMask = hexMask;
            this.asciiTextBox.MaxLength = Bytes;
            this.asciiTextBox.InputMask = new string('C', Bytes);

            for(int i = 0; i < Data.Length; i++) Data[i] = 0;

            UpdateEndianControls();

            UpdateAllControls(EditControl.None);
        }
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SDOWriteValue));
            this.OKButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.decimalTextBox = new System.Windows.Forms.TextBox();
            this.asciiTextBox = new BraveNex.AsciiTextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.lblLSB = new System.Windows.Forms.Label();
            this.lblMSB = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Button();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.hexTextBox = new ControlsBase.MaskedEdit();
            this.buttonToggleEndianVisu = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // OKButton
            // 
            resources.ApplyResources(this.OKButton, "OKButton");
            this.OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OKButton.Name = "OKButton";
            this.helpProvider1.SetShowHelp(this.OKButton, ((bool)(resources.GetObject("OKButton.ShowHelp"))));
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.helpProvider1.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
            // 
            // decimalTextBox
            // 
            resources.ApplyResources(this.decimalTextBox, "decimalTextBox");
            this.decimalTextBox.Name = "decimalTextBox";
            this.helpProvider1.SetShowHelp(this.decimalTextBox, ((bool)(resources.GetObject("decimalTextBox.ShowHelp"))));
            this.decimalTextBox.TextChanged += new System.EventHandler(this.decimalTextBox_TextChanged);
            // 
            // asciiTextBox
            // 
            this.asciiTextBox.ErrorInvalid = false;
            this.asciiTextBox.InputChar = '_';
            this.asciiTextBox.InputMask = "";
            resources.ApplyResources(this.asciiTextBox, "asciiTextBox");
            this.asciiTextBox.Name = "asciiTextBox";
            this.helpProvider1.SetShowHelp(this.asciiTextBox, ((bool)(resources.GetObject("asciiTextBox.ShowHelp"))));
            this.asciiTextBox.StdInputMask = ControlsBase.MaskedEdit.InputMaskType.None;
            this.asciiTextBox.TextChanged += new System.EventHandler(this.asciiTextBox_TextChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this.helpProvider1.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            this.helpProvider1.SetShowHelp(this.label3, ((bool)(resources.GetObject("label3.ShowHelp"))));
            // 
            // lblLSB
            // 
            resources.ApplyResources(this.lblLSB, "lblLSB");
            this.lblLSB.Name = "lblLSB";
            this.helpProvider1.SetShowHelp(this.lblLSB, ((bool)(resources.GetObject("lblLSB.ShowHelp"))));
            // 
            // lblMSB
            // 
            resources.ApplyResources(this.lblMSB, "lblMSB");
            this.lblMSB.Name = "lblMSB";
            this.helpProvider1.SetShowHelp(this.lblMSB, ((bool)(resources.GetObject("lblMSB.ShowHelp"))));
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.helpProvider1.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // helpProvider1
            // 
            resources.ApplyResources(this.helpProvider1, "helpProvider1");
            // 
            // hexTextBox
            // 
            this.hexTextBox.ErrorInvalid = false;
            this.hexTextBox.InputChar = '0';
            this.hexTextBox.InputMask = "";
            resources.ApplyResources(this.hexTextBox, "hexTextBox");
            this.hexTextBox.Name = "hexTextBox";
            this.helpProvider1.SetShowHelp(this.hexTextBox, ((bool)(resources.GetObject("hexTextBox.ShowHelp"))));
            this.hexTextBox.StdInputMask = ControlsBase.MaskedEdit.InputMaskType.None;
            this.hexTextBox.TextChanged += new System.EventHandler(this.hexTextBox_TextChanged);
            // 
            // buttonToggleEndianVisu
            // 
            resources.ApplyResources(this.buttonToggleEndianVisu, "buttonToggleEndianVisu");
            this.buttonToggleEndianVisu.Name = "buttonToggleEndianVisu";
            this.buttonToggleEndianVisu.TabStop = false;
            this.buttonToggleEndianVisu.UseVisualStyleBackColor = true;
            this.buttonToggleEndianVisu.Click += new System.EventHandler(this.buttonToggleEndianVisu_Click);
            // 
            // SDOWriteValue
            // 
            this.AcceptButton = this.OKButton;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.buttonToggleEndianVisu);
            this.Controls.Add(this.hexTextBox);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.lblMSB);
            this.Controls.Add(this.lblLSB);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.asciiTextBox);
            this.Controls.Add(this.decimalTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.OKButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider1.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider1.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SDOWriteValue";
            this.helpProvider1.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion


        private void OKButton_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void asciiTextBox_TextChanged(object sender, System.EventArgs e)
        {
            int i;
            for(i = 0; i < this.asciiTextBox.Text.Length && i < Data.Length; i++)
                Data[i] = (byte)this.asciiTextBox.Text[i];
            for(;i < Data.Length; i++)
                Data[i] = 0;
            UpdateAllControls(EditControl.Ascii);
        }

        private void hexTextBox_TextChanged(object sender, System.EventArgs e)
        {
            byte[] data = ControlsBase.StringToBinary.ToBinary(this.hexTextBox.Text);
            data.CopyTo(Data, 0);

            if (ApplicationSettings.Settings.Instance.SwitchLsbMsbSdoWrite)
            {
                Array.Reverse(Data);
            }

            UpdateAllControls(EditControl.Hexadezimal);
        }

        private void decimalTextBox_TextChanged(object sender, System.EventArgs e)
        {
            if(decimalTextBox.Text.Length == 0)
            {
                SetData(0);
                UpdateHex();
                UpdateAscii();
                prevDecimalText = decimalTextBox.Text;
            }
            else
            {
                // if there are other values than numbers -> Remove
                for(int i= 0; i < decimalTextBox.Text.Length; i++)
                {
                    if(floatNumber)
                    {
                    }
                    else
                    {
                        if(Char.IsDigit(decimalTextBox.Text[i])) continue;
                        if(decimalTextBox.Text[i] == '-' && i == 0 && Signed)
                        {           // if the first char is a minus it is allowed if its a signed datatype
                            if(decimalTextBox.Text.Length == 1) return;   // thats ok
                        }
                        else
                        {           // anywhere else its incorrect, so remove it
                            int sel = decimalTextBox.SelectionStart;
                            int len = decimalTextBox.SelectionLength;
                            if(sel > i) sel--;
                            else if(sel + len > i) len--;
                            if(i < decimalTextBox.Text.Length - 1)
                                decimalTextBox.Text = decimalTextBox.Text.Substring(0, i) + decimalTextBox.Text.Substring(i + 1);
                            else
                                decimalTextBox.Text = decimalTextBox.Text.Substring(0, i);
                            decimalTextBox.SelectionStart = sel;
                            decimalTextBox.SelectionLength = len;
                            i--;
                        }
                    }
                }
                try
                {
                    if(floatNumber)
                    {
                        if(Bytes == 4)
                        {
                            float val = Convert.ToSingle(decimalTextBox.Text);
                            byte[] data = BitConverter.GetBytes(val);
                            data.CopyTo(Data, 0);
                        }
                        else if(Bytes == 8)
                        {
                            double val = Convert.ToDouble(decimalTextBox.Text);
                            byte[] data = BitConverter.GetBytes(val);
                            data.CopyTo(Data, 0);
                        }
                    }
                    else if(Signed)
                    {
                        long val = Convert.ToInt64(decimalTextBox.Text);
                        if(val < Min) val = Min;
                        else if(val > (long) Max) val = (long) Max;
                        if(decimalTextBox.Text != val.ToString())
                        {
                            int sel = decimalTextBox.SelectionStart;
                            int len = decimalTextBox.SelectionLength;
                            decimalTextBox.Text = val.ToString();
                            decimalTextBox.SelectionStart = sel;
                            decimalTextBox.SelectionLength = len;
                        }
                        SetData((ulong) val);
                    }
                    else
                    {
                        ulong val = Convert.ToUInt64(decimalTextBox.Text);
                        if(val < (ulong) Min) val = (ulong) Min;
                        else if(val > Max) val = Max;
                        if(decimalTextBox.Text != val.ToString())
                        {
                            int sel = decimalTextBox.SelectionStart;
                            int len = decimalTextBox.SelectionLength;
                            decimalTextBox.Text = val.ToString();
                            decimalTextBox.SelectionStart = sel;
                            decimalTextBox.SelectionLength = len;
                        }
                        SetData(val);
                    }
                }
                catch(Exception)
                {               // ignore thrown exceptions
                    // reset it to the last known good value
                    string kell = prevDecimalText;
                    // avoid infinite recursion because of text reset
                    prevDecimalText = string.Empty;
                    decimalTextBox.Text = kell;
                }

                prevDecimalText = decimalTextBox.Text;
                UpdateAllControls(EditControl.Decimal);
            }
        }
 

        // we dont mind in which way the datatype is signed or if its a float
        // we copy the bytes one by one to fit it in the datatype
        // because we have a maximum of 8 bytes only 8 byte datatypes couldnt be used
        private void SetData(ulong data)
        {
            for(int i = 0; i < Bytes; i++)
                Data[i] = (byte) ((data >> (8 * i)) & 0xFF);

        }
        private ulong GetDataUnsigned()
        {
            ulong value = 0;
            for(int i = 0; i < Data.Length; i++)
                value |= (ulong) Data[i] << (i * 8);
            return value;
        }
        // for 8bit2bit, 8bit4bit or every uneven datatype it must concern the sign
        private long GetDataSigned()
        {
            ulong value = 0;
            for(int i = 0; i < Data.Length; i++)
                value |= (ulong) Data[i] << (i * 8);
            if((Data[Data.Length - 1] & 0x80) == 0x80)
            {
                for(int i=Data.Length; i < 8; i++)
                    value |= 0xFFUL << (i * 8);
            }            
            return (long) value;
        }

        private void UpdateDecimal()
        {
            if(floatNumber)
            {
                if(Bytes == 4)
                    decimalTextBox.Text = BitConverter.ToSingle(Data, 0).ToString("R");
                else if(Bytes == 8)
                    decimalTextBox.Text = BitConverter.ToDouble(Data, 0).ToString("R");
            }
            else if(Signed)
                decimalTextBox.Text = GetDataSigned().ToString();
            else
                decimalTextBox.Text = GetDataUnsigned().ToString();
        }

        private void UpdateHex()
        {
            byte[] dataArray = new byte[Data.Length];
            Array.Copy(Data, dataArray, Data.Length);

            if (ApplicationSettings.Settings.Instance.SwitchLsbMsbSdoWrite)
            {
                Array.Reverse(dataArray);
            }

            this.hexTextBox.Text = ControlsBase.StringToBinary.ToString(dataArray);
        }

        private void UpdateAscii()
        {
            string s = string.Empty;
            foreach(byte data in Data)
            {
                char c = (char) data;
                s += c.ToString();
            }
            if(this.asciiTextBox.Text != s) this.asciiTextBox.Text = s;
        }

        private void UpdateAllControls(EditControl modified)
        {
            EditControl lastControl = this.lastModified;
            if(lastModified == EditControl.None) lastModified = modified;
            try
            {
                if(lastModified != EditControl.Decimal)
                    UpdateDecimal();
                if(lastModified != EditControl.Hexadezimal)
                    UpdateHex();
                if(lastModified != EditControl.Ascii)
                    UpdateAscii();
            }
            finally
            {
                lastModified = lastControl;
            }
        }
        #region internal helper methodes
        #region EndianSwitch
        private void buttonToggleEndianVisu_Click(object sender, System.EventArgs e)
        {
            ApplicationSettings.Settings.Instance.SwitchLsbMsbSdoWrite = ! ApplicationSettings.Settings.Instance.SwitchLsbMsbSdoWrite;

            UpdateEndianControls();

            UpdateHex();
        }

        private void UpdateEndianControls()
        {
            this.lblLSB.Text = ApplicationSettings.Settings.Instance.SwitchLsbMsbSdoWrite ? "MSB" : "LSB";
            this.lblMSB.Text = ApplicationSettings.Settings.Instance.SwitchLsbMsbSdoWrite ? "LSB" : "MSB";
        }
        #endregion
        #endregion

        private void cancelButton_Click(object sender, System.EventArgs e)
        {
           DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

	}
}
