/*
 * Carries an exception to event handlers through Error, which the constructor sets.
 */
using System;

namespace com.zenvolia.ygorules.Data
{
    public class ErrorEventArgs : EventArgs
    {
        public Exception Error { get; set; }

        public ErrorEventArgs(Exception ex)
        {
            Error = ex;
        }
    }
}
