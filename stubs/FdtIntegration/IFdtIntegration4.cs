// Part of the stand-in for the platform: the FDT integration service's DTM state of device objects (IFdtIntegration4) and its event.
using System;

namespace PELTELOR.ElreVia.FdtIntegration
{
    public interface IFdtIntegration4 : IFdtIntegration3
    {
        /// <summary>Whether the device object is configured through a DTM.</summary>
        bool IsObjectDtmEnabled(int nProjectHandle, Guid objectGuid);

        /// <summary>The state of the object's DTM as shown to the user.</summary>
        string GetDtmStateString(int nProjectHandle, Guid objectGuid);

        event EventHandler<FdtEventArgs> DtmStateChanged;
    }

    public class FdtEventArgs : EventArgs
    {
        public FdtEventArgs(int nProjectHandle, Guid objectGuid)
        {
            ProjectHandle = nProjectHandle;
            ObjectGuid = objectGuid;
        }

        public int ProjectHandle { get; private set; }

        public Guid ObjectGuid { get; private set; }
    }
}
