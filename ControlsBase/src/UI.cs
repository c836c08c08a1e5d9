using System;

namespace ControlsBase
{
    public class UI
    {
        /// <summary>
        /// Values combine as bits, so Enabled | Checked is 3 and Disabled means no bits set.
        /// Normal and Visible are shown and enabled; Invisible hides the element.
        /// </summary>
        [Flags]
        public enum Status { Disabled=0, Enabled=1, Checked=2, Invisible=4, Normal=Enabled, Visible=Enabled };
    }
}
