namespace PELTELOR.ElreVia.DeviceEditorEthercat.ExternalConverter
{
    /// <summary>
    /// A plug-in that makes the safety description (and its CRC file) of a safety module found in an
    /// EtherCAT description; the converter looks for implementations by this interface's name.
    /// </summary>
    public interface IExternalConverter
    {
        void GenerateDevice(string stFileName, string stDeviceName, string stOutputFile, string stModuleIdent, ref byte[] safetyParameters);
    }
}
