// Part of the stand-in for the platform: the communication settings that a device keeps and saves with
// the project (the gateway that reaches it, its address behind that gateway).
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceObject
{
    [TypeGuid("{4a8ca64c-eaa7-4982-83b9-44066b3d92ce}")]
    public class CommunicationSettings : GenericObject2, ICommunicationSettings
    {
        [DefaultSerialization("Gateway")]
        private Guid _gateway;

        [DefaultSerialization("Address")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        private object _address;

        public Guid Gateway
        {
            get { return _gateway; }
            set { _gateway = value; }
        }

        public IDeviceAddress Address
        {
            get { return _address as IDeviceAddress; }
            set { _address = value; }
        }
    }
}
