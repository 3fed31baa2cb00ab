// Part of the stand-in for the platform: the events of a view that is opened or closed, and of one
// that is about to close, which a handler can stop.
using System;
using System.ComponentModel;

namespace PELTELOR.ElreVia.Core.Views
{
    public class ViewCancelEventArgs : CancelEventArgs
    {
        public ViewCancelEventArgs(IView view)
        {
            View = view;
        }

        public IView View { get; private set; }
    }

    public delegate void ViewCancelEventHandler(object sender, ViewCancelEventArgs e);

    public class ViewEventArgs : EventArgs
    {
        public ViewEventArgs(IView view)
        {
            View = view;
        }

        public IView View { get; private set; }
    }

    public delegate void ViewEventHandler(object sender, ViewEventArgs e);
}
