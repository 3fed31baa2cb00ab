/*
 * Exposes one fixed GUID, which CanOpenOnlineService uses as the key to look up a plug-in type.
 */
using System;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    public abstract class CANFDTConstants
    {
        protected CANFDTConstants()
        {
        }

        public static readonly Guid FTD_GUID = new Guid("{3D8C8972-DE43-4457-9EBD-4BA59F2AC6B0}");
    }
}
