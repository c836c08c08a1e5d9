/*
 * Declares an IComparer that also exposes a settable sort order and column.
 */
using System.Collections;

namespace System.Windows.Forms
{
    public interface ITreeListViewItemComparer : IComparer
    {
        SortOrder SortOrder { get; set; }
        int Column { get; set; }
    }
}
