// Part of the stand-in for the platform: the arguments of the SandBar menu event before a menu pops up.
using System;

namespace TD.SandBar
{
    public class MenuPopupEventArgs : EventArgs
    {
    }
}
