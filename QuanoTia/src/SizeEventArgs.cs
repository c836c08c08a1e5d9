/*
 * Carries one integer size to event handlers, set only at construction.
 */
using System;

namespace QuanoTia
{
    public class SizeEventArgs : EventArgs
    {
        public int Size { get; private set; }

        public SizeEventArgs(int size)
        {
            this.Size = size;
        }
    }
}
