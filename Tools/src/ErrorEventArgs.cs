using System;

namespace Tools
{
    /// <summary>
    /// An error with its description and an error code.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(string info, Exception exception, int errorCode)
        {
            this.Message = info;
            this.ErrorCode = errorCode;
        }

        public string Message { get; private set; }

        public int ErrorCode { get; private set; }
    }
}
