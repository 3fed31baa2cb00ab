/*
 * Event data that carries a single read-only message string, fixed when the object is constructed.
 */
using System;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    public class ErrorEventArgs : EventArgs
    {
        private string _stMessage;

        public ErrorEventArgs(string stMessage)
        {
            _stMessage = stMessage;
        }

        public string Message
        {
            get { return _stMessage; }
        }
    }
}
