namespace ControlsBase
{
   using System;
using System.Windows.Forms;
using System.Security.Permissions;
using System.ComponentModel;

/// <summary>
/// A textbox that prevents any space input.
/// </summary>
public class NoSpaceTextBox : TextBox
{
   /// <summary>
   /// Emit when an invalid value is entered.
   /// </summary>
   public event EventHandler<InvalidInputEventArgs> InvalidInput;


   private IFormatProvider formatProvider;
   /// <summary>
   /// Set ot get the format provider to format the text.
   /// </summary>
   public IFormatProvider FormatProvider
   {
      get
      {
         return formatProvider;
      }
      set
      {
         this.formatProvider = value;
      }
   }


   /// <summary>
   /// Emit the InvalidInput event.
   /// </summary>
   /// <param name="input">The invalid input.</param>
   protected void OnInvalidInput(string input)
   {
      if (InvalidInput != null)
      {
         foreach (EventHandler<InvalidInputEventArgs> h in InvalidInput.GetInvocationList())
         {
            // A handler owned by a control on another thread gets the event posted through
            // BeginInvoke, so this control does not wait for it.
            ISynchronizeInvoke target = h.Target as ISynchronizeInvoke;

            if (target != null && target.InvokeRequired)
            {
               // Asynchronous call to main thread
               target.BeginInvoke(h, new object[] { this, new InvalidInputEventArgs(input) });
            }
            else
            {
               // Normal invoke.
               h.Invoke(this, new InvalidInputEventArgs(input));
            }
         }
      }
   }

   private bool checkInput(string input)
   {
      // Only the space character is rejected; tabs and other whitespace pass.
      if (input.Contains(" "))
      {
         OnInvalidInput(input);
         return false;
      }

      return true;
   }

   /// <summary>
   /// Sets the text to the specified string.
   /// </summary>
   /// <value></value>
   /// <returns>The text associated with this control.</returns>
   /// <PermissionSet><IPermission class="System.Security.Permissions.UIPermission" version="1" Unrestricted="true"/><IPermission class="System.Security.Permissions.SecurityPermission" version="1" Flags="UnmanagedCode, ControlEvidence"/></PermissionSet>
   public override string Text
   {
      get
      {
         return base.Text;
      }
      set
      {
         // A value containing a space is dropped and the old text is kept.
         if (checkInput(value))
         {
            base.Text = value;
         }
      }
   }

   /// <summary>
   /// Initializes a key press.
   /// </summary>
   /// <param name="e">A <see cref="KeyPressEventArgs"/> that contains the event data.</param>
   protected override void OnKeyPress(KeyPressEventArgs e)
   {
      // Allow control input.
      if (!char.IsControl(e.KeyChar))
      {         
          // Builds the text as it would be after the key replaces the selection: "abcd" with
          // selection start 1, length 2 and key 'x' gives "axd".
          string text = 
            Text.Substring(0, this.SelectionStart)
            + e.KeyChar.ToString() 
            + Text.Substring(this.SelectionStart + this.SelectionLength);

         if (!checkInput(text))
         {
            e.Handled = true;
         }
      }

      // The base is called even for a rejected key, so KeyPress subscribers still see it.
      base.OnKeyPress(e);
   }

   [SecurityPermissionAttribute(SecurityAction.LinkDemand,
   Flags = SecurityPermissionFlag.UnmanagedCode)]
   protected override void WndProc(ref Message m)
      {
         
         switch (m.Msg)
         {
            // A paste is checked against the text it would produce, using the same replacement
            // rule as typing, and is swallowed if that text has a space. Clipboard data with no
            // text goes straight to default handling.
            case (Win32.Msgs.WM_PASTE):
               IDataObject iData = Clipboard.GetDataObject();
               if (iData.GetDataPresent(DataFormats.Text))
               {

                  string clip = iData.GetData(DataFormats.Text).ToString();
                  string newtext = this.Text;

                  if (SelectionLength > 0)
                  {
                     if (SelectionStart == 0)
                     {
                        newtext = clip + newtext.Substring(SelectionLength, newtext.Length - SelectionLength);
                     }
                     else
                     {
                        newtext = newtext.Substring(0, SelectionStart)
                                + clip + 
                                newtext.Substring(SelectionStart + SelectionLength,
                                newtext.Length - SelectionStart - SelectionLength);
                     }
                  }
                  else
                  {
                     newtext =
                        newtext.Substring(0, SelectionStart)
                        + clip
                        + newtext.Substring(SelectionStart, newtext.Length- SelectionStart);
                  }
                  
                  if (checkInput(newtext))
                  {
                     base.WndProc(ref m);
                  }
               }
               else
               {
                  base.WndProc(ref m);
               }
               break;

            default:
               base.WndProc(ref m);
               break;
         }
      }

}
}
