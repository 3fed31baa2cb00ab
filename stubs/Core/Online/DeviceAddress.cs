// Part of the stand-in for the platform: a device's address behind a gateway, its 16-bit components
// written as four hex digits each, joined by dots ("0012.0A34"); saved with the device.
using System;
using System.Globalization;
using System.Linq;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.Online
{
    [TypeGuid("{184f74ea-35da-4c3c-b377-0534fd9d65c4}")]
    public class DeviceAddress : GenericObject2, IDeviceAddress
    {
        [DefaultSerialization("Components")]
        private ushort[] _components = new ushort[0];

        /// <summary>The empty address.</summary>
        public DeviceAddress()
        {
        }

        /// <summary>The address of the text; the empty text is the empty address, a component that is no
        /// hex number of 16 bits throws.</summary>
        public DeviceAddress(string stAddress)
        {
            if (!string.IsNullOrEmpty(stAddress))
                _components = stAddress.Split('.').Select(st => ushort.Parse(st, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture)).ToArray();
        }

        public int Length
        {
            get { return _components.Length; }
        }

        public void SetAddress(string stAddress)
        {
            _components = new DeviceAddress(stAddress)._components;
        }

        public bool IsAncestorOf(IDeviceAddress address)
        {
            DeviceAddress other = address as DeviceAddress;
            return other != null && other._components.Length > _components.Length
                && _components.SequenceEqual(other._components.Take(_components.Length));
        }

        public override string ToString()
        {
            return string.Join(".", _components.Select(us => us.ToString("X4")));
        }
    }
}
