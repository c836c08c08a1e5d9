/*
 * Turns a left-button press and drag on a control into a Windows Forms drag-and-drop operation. A
 * left press records the start point and arms a pending drag. A move outside the system drag
 * rectangle starts DoDragDrop with data and effects from the subclass. Releasing the button or
 * leaving the control disarms it. Drag-target events on the same control go straight to the
 * abstract handlers, so one subclass can act as both the drag source and the drop target. The
 * virtual mouse hooks run before the base logic for every event.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using System.Drawing;

namespace SysaTix
{
    public abstract class DragDropBase
    {
        /// <summary>
        /// True from a left press until the drag starts, the button is released or the mouse leaves
        /// the control.
        /// </summary>
        bool bDragPending = false;
        Point ptDragStart = new Point();
        Control control = null;

        public DragDropBase(Control control)
        {
            this.control = control;

            control.MouseDown += new MouseEventHandler(MouseDown);
            control.MouseMove += new MouseEventHandler(MouseMove);
            control.MouseUp += new MouseEventHandler(MouseUp);
            control.MouseLeave += new EventHandler(MouseLeave);

            control.DragOver += new DragEventHandler(DragOver);
            control.DragLeave += new EventHandler(DragLeave);
            control.DragDrop += new DragEventHandler(DragDrop);
        }

        ~DragDropBase()
        {
            // Delegates compare equal by target and method, so these new instances match and
            // remove the ones the constructor added.
            control.MouseDown -= new MouseEventHandler(MouseDown);
            control.MouseMove -= new MouseEventHandler(MouseMove);
            control.MouseUp -= new MouseEventHandler(MouseUp);
            control.MouseLeave -= new EventHandler(MouseLeave);

            control.DragOver -= new DragEventHandler(DragOver);
            control.DragLeave -= new EventHandler(DragLeave);
            control.DragDrop -= new DragEventHandler(DragDrop);
        }

        protected abstract DataObject CreateDataObject(out DragDropEffects allowedEffects);
        protected abstract void OnDragOver(object sender, DragEventArgs e);
        protected abstract void OnDragLeave(object sender, EventArgs e);
        protected abstract void OnDragDrop(object sender, DragEventArgs e);

        public void MouseDown(object sender, MouseEventArgs e)
        {
            OnMouseDown(sender, e);
            // The hook has already run for every button; only the left button arms a drag.
            if (e.Button != MouseButtons.Left)
                return;
            ptDragStart.X = e.X;
            ptDragStart.Y = e.Y;
            bDragPending = true;
        }

        public void MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                OnMouseMove(sender, e);
                // Uses a bit test because other buttons may be held at the same time as the left
                // one.
                if (bDragPending && ((e.Button & MouseButtons.Left) == MouseButtons.Left))
                {
                    Size szDragSize = SystemInformation.DragSize;
                    // The rectangle is centred on the current point. With a 4 by 4 drag size, a
                    // start at (10,10) and a move to (12,10) give X 10 to 13, which still contains
                    // 10, so nothing happens. A move to (13,10) gives X 11 to 14, which no longer
                    // contains it, so the drag starts.
                    Rectangle rectDragRect = new Rectangle(new Point(e.X - (szDragSize.Width / 2), e.Y - (szDragSize.Height / 2)), szDragSize);

                    if (!rectDragRect.Contains(ptDragStart.X, ptDragStart.Y))
                    {
                        // Disarmed before CreateDataObject runs, so a null result or an exception
                        // does not retry on every later move; the user must press the button
                        // again.
                        bDragPending = false;

                        DragDropEffects allowedEffects;
                        DataObject dataObject = CreateDataObject(out allowedEffects);
                        // A null data object cancels the drag silently, with no OnBeginDragDrop
                        // call.
                        if (dataObject == null)
                            return;

                        OnBeginDragDrop(dataObject);
                        // DoDragDrop blocks until the drop completes or is cancelled, and the
                        // drop-target handlers may run on this same control meanwhile.
                        control.DoDragDrop(dataObject, allowedEffects);
                    };
                }
            }
            catch { }
        }
        protected virtual void OnBeginDragDrop(DataObject dataObject) { }

        public void MouseUp(object sender, MouseEventArgs e)
        {
            OnMouseUp(sender, e);
            bDragPending = false;
        }

        public void MouseLeave(object sender, EventArgs e)
        {
            OnMouseLeave(sender, e);
            bDragPending = false;
        }

        void DragOver(object sender, DragEventArgs e)
        {
            OnDragOver(sender, e);
        }

        void DragLeave(object sender, EventArgs e)
        {
            OnDragLeave(sender, e);
        }

        void DragDrop(System.Object sender, System.Windows.Forms.DragEventArgs e)
        {
            OnDragDrop(sender, e);
        }

        protected virtual void OnMouseDown(object sender, MouseEventArgs e) { }
        protected virtual void OnMouseMove(object sender, MouseEventArgs e) { }
        protected virtual void OnMouseUp(object sender, MouseEventArgs e) { }
        protected virtual void OnMouseLeave(object sender, EventArgs e) { }
    }
}
