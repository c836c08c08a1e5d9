/*
 * Widens the drop-down list of a combo box, when DropDownAutoWidth is set, to fit the longest item
 * text just before the list opens.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design;

namespace SelveRel.Visuals
{
    [ToolboxBitmap(typeof(AdvancedComboBox), "SelveRel_icon.ico")]
    public class AdvancedComboBox : ComboBox
    {
        private bool dropDownAutoWidth = false;

        [DefaultValue(false)]
        [Description("wenn true, wird die Breite des DropDown automatisch angepasst")]
        [Category("Behavior")]
        public bool DropDownAutoWidth
        {
            get { return dropDownAutoWidth; }
            set { dropDownAutoWidth = value; }
        }
        
        public AdvancedComboBox()
        {
        }

        protected override void OnDropDown(EventArgs e)
        {
            if (dropDownAutoWidth)
            {
                Graphics g = CreateGraphics();
                // Starts from the current DropDownWidth, so the list only grows and never shrinks;
                // e.g. width 120 with items measuring 90 and 150 pixels becomes 150.
                int maxWidth = this.DropDownWidth;

                foreach (var item in this.Items)
                {
                    // Measures each item's ToString() text in the control's Font.
                    int currWidth = (int)g.MeasureString(item.ToString(), Font).Width;
                    if (currWidth > maxWidth)
                    {
                        maxWidth = currWidth;
                    }
                }

                this.DropDownWidth = maxWidth;
            }

            base.OnDropDown(e);
        }
    }
}
