/*
 * Contracts for a window listing communication packages, with freeze, follow-last and filter
 * support, and for a log-file viewer that loads package batches upward or downward and raises
 * EndReached.
 */
using System;
using System.Windows.Forms;

namespace ControlsBase
{
    public delegate void EndReachedDelegate(object sender, EndReachedArgs args);

	public interface ILogWindow
	{
		void Add(CommBase.ICommPackage package);
        void UpdateItems();
        event System.EventHandler<System.EventArgs> FocusLastChanged;
        bool Freeze{get;set;}
        bool FocusLast{get;set;}
        void Filtered(CommBase.ICommPackage package);
        void Clear();
        event LogWindowDelegates.PropagateSelection PropagateSelection;
	}

    public interface ILogFileViewer
    {
        void Reset();
        event EndReachedDelegate EndReached;
        void Load(CommBase.ICommPackage[] packages, bool up);
        void EndLogMode();
    }
}
