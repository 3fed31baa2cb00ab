// Part of the stand-in for the platform: the arguments of an event that a handler vetoes by handing back
// the exception that tells why.
using System;

namespace PELTELOR.ElreVia
{
    public class CancelEventArgsEx : EventArgs
    {
        /// <summary>Why a handler vetoed, null while none did.</summary>
        public Exception Exception { get; private set; }

        public void Cancel(Exception exception)
        {
            Exception = exception;
        }
    }
}
