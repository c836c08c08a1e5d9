using System;
using System.Drawing;

namespace SelveRel.Visuals
{
    /// <summary>
    /// Defines event data for an event that occurs when the color of
    /// a SelveRel.Visuals.ColorComboBox control is changed.
    /// </summary>
    public class ColorChangedEventArgs : System.EventArgs
    {
      /// <summary>
      /// Initializes a new instance of the SelveRel.Visuals.ColorChangedEventArgs class.
      /// </summary>
      /// <param name="newColor">The System.Drawing.Color that is now selected</param>
      public ColorChangedEventArgs( System.Drawing.Color newColor )
        {
          // Set only here, so the reported colour cannot change after the event is raised.
          this.newColor = newColor;
        }

      /// <summary>
      /// Gets the System.Drawing.Color that is now selected
      /// </summary>
      public Color NewColor
        {
          get 
            { 
              return newColor;
            }
        }

      /// <summary>
      /// Backing field for NewColor; it has no setter.
      /// </summary>
      private Color newColor; 
       
     }
}
