/*
 * Shows a SymbolInterpreterItem as a tree-list row with four columns: name, CobID in hex, value
 * and hit count. A disabled interpreter is drawn in gray with a disabled-looking icon. The row
 * listens to the interpreter's Changed event to refresh its name, CobID and colour, then raises
 * its own Changed. Remove detaches that listener. Value and hits are not refreshed on Changed; a
 * caller polls the NeedsUpdate methods and calls the matching Update method.
 */
using SysaTix.CANOpenTree;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;

namespace SysaTix
{
    class SymbolInterpreterListViewItem : TreeListViewItem, ControlsBase.IHaveProperties
    {
        public event EventHandler<EventArgs> Changed;

        public SymbolInterpreterItem SymbolInterpreter { get; set; }

        static private readonly Color ColorDisabled = Color.Gray;

        /// <summary>
        /// Symbol may be null, giving a null initial text; Update replaces it with the
        /// interpreter's Name straight away.
        /// </summary>
        public SymbolInterpreterListViewItem(SymbolInterpreterItem symbolInterpreter) : base(symbolInterpreter.Symbol?.Name)
        {
            this.SymbolInterpreter = symbolInterpreter;
            // Three "-" placeholders are added, which the code reads as indices 1 to 3 for CobID,
            // value and hits.
            SubItems.Add(new ListViewSubItem(this, "-") { Font = CommandTree.FixedWidthFont });
            SubItems.Add(new ListViewSubItem(this, "-"));
            SubItems.Add(new ListViewSubItem(this, "-"));

            SymbolInterpreter.Changed += new EventHandler<PropertyChangedEventArgs>(SymbolInterpreter_Changed);
            Update();
        }

        void SymbolInterpreter_Changed(object sender, PropertyChangedEventArgs e)
        {
            Update();
            OnChanged();
        }

        public override void Remove()
        {
            // Detaching here stops the interpreter from updating, and keeping a reference to, a
            // row that is no longer in the list.
            SymbolInterpreter.Changed -= new EventHandler<PropertyChangedEventArgs>(SymbolInterpreter_Changed);
            base.Remove();
        }

        private void Update()
        {
            Text = SymbolInterpreter.Name;
            // Formats the CobID in uppercase hex, so 385 is shown as "181".
            SubItems[1].Text = SymbolInterpreter.CobID.ToString("X");
            if (SymbolInterpreter.Enabled)
                ForeColor = Color.Black;
            else
                ForeColor = ColorDisabled;
        }

        public bool HitsNeedUpdate()
        {
            // Compares the displayed text so callers can skip redundant repaints. The initial "-"
            // never equals a number's string, so the first check is true.
            return SubItems[3].Text != SymbolInterpreter.Hits.ToString();
        }

        public void UpdateHits()
        {
            SubItems[3].Text = SymbolInterpreter.Hits.ToString();
        }

        public bool ValueNeedsUpdate()
        {
            return SubItems[2].Text != SymbolInterpreter.Value;
        }

        public void UpdateValue()
        {
            SubItems[2].Text = SymbolInterpreter.Value;
        }

        public override void DrawItemIcon(Graphics graphics, Image image, int x, int y)
        {
            // ControlPaint draws the greyed image against a white background.
            if (!SymbolInterpreter.Enabled)
                ControlPaint.DrawImageDisabled(graphics, image, x, y, Color.White);
            else
                base.DrawItemIcon(graphics, image, x, y);
        }

        public ControlsBase.CanPropertyBag Property
        {
            get
            {
                return SymbolInterpreter.Property;
            }
        }

        protected virtual void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

    }
}
