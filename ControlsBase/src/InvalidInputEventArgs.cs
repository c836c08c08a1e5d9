/*
 * Event data exposing one read-only string, Input, which the constructor sets and which may be
 * null.
 */
using System;

namespace ControlsBase
{
    public class InvalidInputEventArgs : EventArgs
    {
        string input = String.Empty;

        public string Input { get { return input; } }

        public InvalidInputEventArgs(string input)
        {
            this.input = input;
        }
    }
}
