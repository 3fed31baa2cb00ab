/*
 * Pairs a modular-device profile with an object index and exposes Write overloads that take a
 * subindex plus a byte, ushort or uint value.
 */
using PELTELOR.ElreVia;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.ModularDevice
{
    class SDOWriter
    {
        private EthercatModularDevice.IModularDeviceProfile profile;
        private uint index;

        internal SDOWriter(EthercatModularDevice.IModularDeviceProfile profile, uint index)
        {
            this.profile = profile;
            this.index = index;
        }

        internal void Write(ushort subindex, byte data)
        {

        }
        internal void Write(ushort subindex, ushort data)
        {

        }
        internal void Write(ushort subindex, uint data)
        {

        }
    }
}
