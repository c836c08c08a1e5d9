/*
 * A text box that shows one window of a byte buffer as hex digit groups and writes the user's
 * edits back into that buffer. SetData stores a copy of the bytes and a start offset, and GetText
 * renders up to bytesPerLine bytes from there. Each valid edit rebuilds the whole buffer from the
 * unshown prefix, the edited text and the unshown suffix, raises DataChanged and re-renders. The
 * key and click handlers keep the caret off the group separators, assuming each group is
 * 2*bytesPerPacket digits plus one separator. Overrun asks the host to scroll the window backward
 * (true) or forward (false).
 */
using System;
using System.Windows.Forms;

namespace ControlsBase
{
    public class HexEditBox : TextBox
    {
        public HexEditBox(int bytesPerPacket, int bytesPerLine)
        {
            this.bytesPerPacket = bytesPerPacket;
            this.bytesPerLine = bytesPerLine;

            this.TextChanged += new EventHandler(HexEditBox_TextChanged);
            this.KeyDown += new KeyEventHandler(HexEditBox_KeyDown);
            this.Click += new EventHandler(HexEditBox_Click);
            this.VisibleChanged += new EventHandler(HexEditBox_VisibleChanged);
        }

        public delegate void NewData(byte[] newData);
        public event NewData DataChanged;

        public delegate void OutOfRange(bool pref);
        public event OutOfRange Overrun;

        public void SetData(byte[] data, int offset)
        {
            // The copy keeps later changes to the caller's array from reaching this buffer.
            this.data = new byte[data.Length];
            Array.Copy(data, 0, this.data, 0, data.Length);

            this.offset = offset;
            this.GetText();
        }
        public byte[] Data
        {
            get { return this.data; }
        }

        private byte[] GetData()
        {
            
            if (this.data == null)
                return new byte[0]; 
            
            string strStart = StringToBinary.ToString(this.data, 0, this.offset, int.MaxValue, 16);
            string strMiddle = this.GetUnsplittedText();
            string strEnd = string.Empty;
            
            // Bytes beyond the visible window are kept only when some exist; with 20 bytes, offset
            // 8 and bytesPerLine 8, bytes 16 to 19 make up the suffix.
            if (this.offset + this.bytesPerLine < data.Length)
                strEnd = StringToBinary.ToString(this.data, this.offset + this.bytesPerLine, this.data.Length - (this.offset + this.bytesPerLine), int.MaxValue, 16);
            
            string text = AlignToByte(strStart + strMiddle + strEnd);

            return StringToBinary.ToBinary(text);
        }
        private string AlignToByte(string text)
        {
            if (text.Length % 2 == 0)
               return text;

            // An odd digit count gets a trailing "0" so it parses as whole bytes, and digitAdded
            // records that. On the next odd count ending in '0', that pad is dropped instead:
            // "1A2" becomes "1A20", and a later "1A0" becomes "1A".
            if (this.digitAdded && text[text.Length - 1] == '0')
            {
                text = text.Substring(0, text.Length - 1);
                this.digitAdded = false;
            }
            else
            {
                text = text + "0";
                this.digitAdded = true;
            }

            return text;
        }
        private string GetUnsplittedText()
        {
            string[] parts = this.Text.Split(' ');
            string text = string.Empty;

            for (int i = 0; i < parts.Length; i++)
                text += parts[i];

            return text;
        }

        private void RaiseDataChanged()
        {
            if (DataChanged != null)
                DataChanged(this.data);
        }
        private void RaiseOverrun(bool pref)
        {
            if (this.Overrun == null || this.data == null)
                return;

            // The event fires only when there is somewhere to move: backward needs offset > 0, and
            // forward needs bytes past offset + length.
            if (pref && !(this.offset > 0))
                return;
            if (!pref && !(this.offset + this.length < this.data.Length))
                return;

            Overrun(pref);
        }
        private void GetText()
        {
            // The window is clipped at the end of the buffer: 20 bytes, offset 16 and bytesPerLine
            // 8 give length 4.
            this.length = Math.Min(this.bytesPerLine, this.data.Length - this.offset);
            // Setting Text moves the caret, so its position is saved and restored around the
            // assignment.
            int selection = this.SelectionStart;
            this.Text = StringToBinary.ToString(this.data, this.offset, this.length, this.bytesPerPacket, 16);
            this.SelectionStart = selection;
        }
        private static bool IsValid(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {

                if ((text[i] < 'A' || text[i] > 'F') &&
                    (text[i] < 'a' || text[i] > 'f') &&
                    (text[i] < '0' || text[i] > '9') &&
                     text[i] != ' ')
                    return false;
            }

            return true;
        }

        private void Reset()
        {
            this.oldValue = string.Empty;
            this.digitAdded = false;
            this.data = null;
            this.offset = 0;
            this.length = 0;
        }

        

        private void HexEditBox_TextChanged(object sender, EventArgs e)
        {
            // Assigning Text inside this handler raises TextChanged again, and this flag stops
            // that nested call. Edits are ignored while no buffer is loaded.
            if (this.isValidating || this.data == null)
                return;
            this.isValidating = true;

            if (!IsValid(this.Text))
            {
                int start = this.SelectionStart;
                // Text with a non-hex character is rolled back to the last accepted text, and the
                // caret steps back over the rejected character.
                this.Text = this.oldValue;
                this.SelectionStart = start - 1;
                this.isValidating = false;
            }
            else
            {
                this.data = GetData();
                this.RaiseDataChanged();
                this.GetText();
                this.oldValue = this.Text;

                this.isValidating = false;

                // With bytesPerPacket 2 a group is 5 characters wide, so position 4 is a separator
                // and the caret is pushed past it to 5.
                if ((this.SelectionStart + 1) % (2 * bytesPerPacket + 1) == 0)
                    this.SelectionStart++;

                // Set by the key or click handlers when the caret could not yet pass a separator
                // because the text was too short; it moves now that the text has been rebuilt.
                if (this.moveCaret)
                {
                    this.SelectionStart++;
                    this.moveCaret = false;
                }

                if (this.SelectionStart == this.Text.Length)
                    this.RaiseOverrun(false);
            }
        }

        private void HexEditBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Right && !e.Shift)
            {
                this.moveCaret = false;

                if (this.SelectionStart >= this.Text.Length)
                {
                    SelectionStart = this.Text.Length;

                    this.RaiseOverrun(false);
                }
                else if ((this.SelectionStart + 2) % (2 * bytesPerPacket + 1) == 0)
                {
                    if (this.SelectionStart + 2 > this.Text.Length)
                        this.moveCaret = true;
                    this.SelectionStart += 2;
                }
                else
                    this.SelectionStart += 1;

                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Left && !e.Shift)
            {
                this.moveCaret = false;

                if (this.SelectionStart <= 0)
                {
                    SelectionStart = 0;
                    this.RaiseOverrun(true);
                }
                else if (this.SelectionStart % (2 * bytesPerPacket + 1) == 0)
                    this.SelectionStart -= 2;
                else
                    this.SelectionStart -= 1;

                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Up && !e.Shift)
            {
                this.RaiseOverrun(true);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Down && !e.Shift)
            {
                this.RaiseOverrun(false);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Back && this.SelectionStart % (2 * bytesPerPacket + 1) == 0 && this.SelectionStart > 0)
            {
                this.moveCaret = false;
                this.SelectionStart--;
            }
            else
            {
                this.moveCaret = false;

                // Before a typed key lands on a separator, the caret is moved past it, or the move
                // is deferred via moveCaret when the separator lies beyond the current text.
                if ((this.SelectionStart + 1) % (2 * bytesPerPacket + 1) == 0)
                    if (e.KeyCode != Keys.Left && e.KeyCode != Keys.Back)
                    {
                        if (this.SelectionStart + 1 > this.Text.Length)
                            this.moveCaret = true;
                        else
                            this.SelectionStart++;
                    }
                    else
                        this.SelectionStart--;
                
            }
        }

        private void HexEditBox_Click(object sender, EventArgs e)
        {
            this.moveCaret = false;

            if (this.Text.Length < 2)
                return;

            if ((this.SelectionStart + 1) % (2 * bytesPerPacket + 1) == 0)
            {
                if (this.SelectionStart + 1 > this.Text.Length)
                    this.moveCaret = true;
                else
                    this.SelectionStart++;
            }

            if (this.SelectionStart >= this.Text.Length)
                this.SelectionStart = this.Text.Length;
        }
        
        private void HexEditBox_VisibleChanged(object sender, EventArgs e)
        {
            // Hiding or showing the box drops the buffer, so edits are ignored until SetData is
            // called again.
            this.Reset();
        }


        /// <summary>
        /// Full buffer; only bytes from offset to offset + length are shown.
        /// </summary>
        private byte[] data;
        private int offset;
        private int length;

        /// <summary>
        /// Last text that passed validation, used to undo invalid input.
        /// </summary>
        private string oldValue;
        private bool digitAdded;
        private bool isValidating = false;

        private int bytesPerPacket;
        private int bytesPerLine;

        private bool moveCaret;
    }
}
