using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.LibManObject
{
    /// <summary>A licence dongle of that firm and product code came or went.</summary>
    internal class DongleWatcherEventArgs : EventArgs
    {
        internal DongleWatcherEventArgs(uint nFirmCode, uint nProductCode)
        {
            FirmCode = nFirmCode;
            ProductCode = nProductCode;
        }

        internal uint FirmCode { get; private set; }

        internal uint ProductCode { get; private set; }
    }

    /// <summary>
    /// Watches the licence dongles of licensed libraries. The dongle runtime (part 108) finds no
    /// dongle here, so none ever comes or goes and Changed is never raised.
    /// </summary>
    internal class DongleWatcher
    {
        internal event EventHandler<DongleWatcherEventArgs> Changed;

        internal void StopWatchingAll()
        {
        }
    }
}
