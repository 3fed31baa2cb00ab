/*
 * Struct holding vendor, product and revision numbers plus an all-PDOs-enabled flag.
 */
namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.OldImplementation
{
    public struct SlaveInfo
    {
        public uint uiVendorNumber;
        public uint uiProductNumber;
        public uint uiRevisionNumber;
        public bool bAllPDOsEnabled;
    }
}
