using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Installer
{
    /// <summary>
    /// Offers the IODD converter to the device repository (its install dialog lists the filter of
    /// each converter factory and converts the picked files with the factory's converter). The
    /// patterns are those that IODDConverter.Import tells apart by the file name.
    /// </summary>
    [TypeGuid("{2B0F3E6C-5D1A-4C8E-9F2B-7A140D10DD11}")]
    public class IODDConverterFactory : IDeviceDescriptionConverterFactory
    {
        public string FileFilter
        {
            get { return "IO-Link device descriptions (*1.1.xml;*1.0.1.xml)|*1.1.xml;*1.0.1.xml"; }
        }

        /// <summary>A new converter each time: it keeps the state of the one file it imported.</summary>
        public IDeviceDescriptionConverter Create()
        {
            return new IODDConverter();
        }

        public string Name
        {
            get { return "IODD Converter"; }
        }
    }
}
