/*
 * Carries the text that failed validation to the InvalidInput subscribers of HexNumberTextBox.
 */
using System;

namespace SelveRel.Visuals
{
    public class InvalidInputEventArgs : EventArgs
    {
        public string Input
        {
            get { return input; }
        }
        private string input = string.Empty;

        public InvalidInputEventArgs(string input)
        {
            this.input = input;
        }
    }
}
