/*
 * Helpers for inspecting input before import: GetEDSType classifies an EDS stream by the sections
 * it contains, and IsImage tests whether a file loads as an image.
 */
using PELTELOR.ElreVia.IniFiles;
using System;
using System.IO;
using System.Drawing;

namespace PELTELOR.ElreVia.EdsDeviceDescriptionConverter
{
    public class Helper
    {
        /// <summary>
        /// Checks in a fixed order and returns on the first hit. A DeviceInfo section means
        /// CANopen. Otherwise the device classification entries are scanned in order, and the first
        /// value containing ethernetip or devicenet, in any case, decides. After that, an IO_Info
        /// section means DeviceNet and a Modular section a CIP chassis. Loading reads from the
        /// stream, which is why Import resets its position afterwards.
        /// </summary>
        public static EDSType GetEDSType(Stream stream)
        {
            IniFile eds = new IniFile();
            eds.Load(new StreamReader(stream));
            if (eds.Find("DeviceInfo") != null)
            {
                return EDSType.CANOPEN;
            }

            IniSection section = eds.Find("device classification");
            if (section != null)
            {
                for (int i = 0; i < section.GetCount(); ++i)
                {
                    IniSectionEntry entry = section.GetSectionEntry(i + 1);
                    string stType = entry.GetValue().ToLowerInvariant();
                    if (stType.Contains("ethernetip"))
                    {
                        return EDSType.ETHERNETIP;
                    }
                    else if (stType.Contains("devicenet"))
                    {
                        return EDSType.DEVICENET;
                    }
                }
            }

            if (eds.Find("IO_Info") != null)
            {
                return EDSType.DEVICENET;
            }

            if (eds.Find("Modular") != null)
            {
                return EDSType.CIP_CHASSIS;
            }
            return EDSType.UNKNOWN;
        }

        /// <summary>
        /// The image is disposed at once. Any exception while loading, including a missing file,
        /// counts as not an image.
        /// </summary>
        public static bool IsImage(string stFilePath)
        {
            try
            {
                using (Image pic = Image.FromFile(stFilePath))
                {
                }
            }

            catch
            {
                //image loading has failed => no image
                return false;
            }
            return true;
        }
    }
}
