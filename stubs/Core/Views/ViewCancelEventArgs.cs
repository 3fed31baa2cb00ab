// Part of the stand-in for the platform: the event of a view that is about to close, which a handler
// can stop.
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
}
