using System;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace System.Windows.Forms
{
    #region ScrollValues
    /// <summary>
    /// Scroll request codes in the Win32 scroll-bar message format.
    /// </summary>
    public enum ScrollValues
    {
        /// <summary>
        /// Vertical and horizontal names share a value; the bar being scrolled tells them apart.
        /// </summary>
        SB_LINEUP = 0,
        SB_LINELEFT = 0,
        SB_LINEDOWN = 1,
        SB_LINERIGHT = 1,
        SB_PAGEUP = 2,
        SB_PAGELEFT = 2,
        SB_PAGEDOWN = 3,
        SB_PAGERIGHT = 3,
        /// <summary>
        /// Scroll to the start or end of the range.
        /// </summary>
        SB_TOP = 6,
        SB_BOTTOM = 7,
        /// <summary>
        /// Sent when the user releases the scroll bar.
        /// </summary>
        SB_ENDSCROLL = 8
    }
    #endregion

    #region TreeListViewExpandMethod
    /// <summary>
    /// Sets which double-click gesture expands or collapses a node.
    /// </summary>
    [Serializable]
    public enum TreeListViewExpandMethod
    {
        IconDbleClick,
        EntireItemDbleClick,
        ItemOnlyDbleClick,
        /// <summary>
        /// Double-clicks never expand or collapse.
        /// </summary>
        None,
        /// <summary>
        /// A single click on the item expands or collapses it.
        /// </summary>
        SingleClick,
        /// <summary>
        /// A double-click anywhere on the row expands or collapses it; expanding opens every level below too.
        /// </summary>
        AllLevels,
        /// <summary>
        /// Items are never expanded by the mouse, so their children never become visible that way.
        /// </summary>
        NeverVisible
    }
    #endregion

    #region TreeListViewAction
    /// <summary>
    /// Reports what caused an expand or collapse and which one it was.
    /// </summary>
    [Serializable]
    public enum TreeListViewAction
    {
        /// <summary>
        /// The user initiated action with keyboard
        /// </summary>
        ByKeyboard,

        /// <summary>
        /// The user initiated action with mouse
        /// </summary>
        ByMouse,

        /// <summary>
        /// The type of action was collapse
        /// </summary>
        Collapse,

        /// <summary>
        /// The type of action was expand
        /// </summary>
        Expand,

        /// <summary>
        /// The user initiated another type of action
        /// </summary>
        Unknown
    }
    #endregion
}
