using System;
using System.IO;
using System.Xml;

namespace PELTELOR.ElreVia.Ethercat
{
    public partial class EthercatDeviceDescriptionConverter
    {
        /// <summary>
        /// Reads an EtherCAT description: a module file (root EtherCATModule) gives its modules, any
        /// other file is read as a device description (root EtherCATInfo) and gives its devices. A
        /// stream that is no XML adds nothing.
        /// </summary>
        private void ReadEthercatXMLFile(Stream stream, string stStreamName)
        {
            MemoryStream buffer = new MemoryStream();
            stream.CopyTo(buffer);
            string stRoot = null;
            try
            {
                buffer.Position = 0;
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.XmlResolver = null;
                settings.DtdProcessing = DtdProcessing.Ignore;
                using (XmlReader reader = XmlReader.Create(buffer, settings))
                {
                    if (reader.MoveToContent() == XmlNodeType.Element)
                        stRoot = reader.LocalName;
                }
            }
            catch (XmlException)
            {
                return;
            }
            buffer = new MemoryStream(buffer.ToArray());
            if (stRoot == "EtherCATModule")
                ReadEthercatModuleFile(buffer, stStreamName);
            else
                ReadEthercatFile(buffer, stStreamName);
        }
    }
}
