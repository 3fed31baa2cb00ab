/*
 * Builds two fixed tables, one for inputs and one for outputs, each pairing an ObjectType with a
 * list of integer codes. Each table is built on the first read of its property, kept in a static
 * field and returned as that same list on every later read.
 */
using System.Collections.Generic;
using System.Text;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    internal static class DeviceProfile
    {
        /// <summary>
        /// As a struct, an entry is copied when added to a list, so reusing the local variable
        /// leaves stored entries intact, but its list is shared by reference.
        /// </summary>
        public struct DeviceProfileEntry
        {
            public ObjectType eInputType;
            public List<int> lObjectList;
        }
        private static List<DeviceProfileEntry> _lInputDeviceProfiles;
        public static List<DeviceProfileEntry> lInputDeviceProfiles
        {
            get
            {
                // The field is null only before the first read; callers then all get the same
                // list, so an edit by one caller is seen by every later caller.
                if (_lInputDeviceProfiles == null)
                {
                    _lInputDeviceProfiles = new List<DeviceProfileEntry>();
                    DeviceProfileEntry e = new DeviceProfileEntry();

                    e.eInputType = ObjectType.DigInputs;
                    e.lObjectList = new List<int>();
                    e.lObjectList.Add(0x6000);
                    e.lObjectList.Add(0x6020);
                    e.lObjectList.Add(0x6100);
                    e.lObjectList.Add(0x6120);
                    _lInputDeviceProfiles.Add(e);

                    e.eInputType = ObjectType.AnaInputs;
                    // A new list is needed here: reusing the previous one would make the digital
                    // and analog entries share and mix their codes.
                    e.lObjectList = new List<int>();
                    e.lObjectList.Add(0x6401);
                    _lInputDeviceProfiles.Add(e);

                    e.eInputType = ObjectType.Encoder;
                    e.lObjectList = new List<int>();
                    e.lObjectList.Add(0x6820);
                    _lInputDeviceProfiles.Add(e);
                }
                return _lInputDeviceProfiles;
            }
        }
        private static List<DeviceProfileEntry> _lOutputDeviceProfiles;
        public static List<DeviceProfileEntry> lOutputDeviceProfiles
        {
            get
            {
                if (_lOutputDeviceProfiles == null)
                {
                    _lOutputDeviceProfiles = new List<DeviceProfileEntry>();
                    DeviceProfileEntry e = new DeviceProfileEntry();

                    // The output table stores output kinds in the field named eInputType.
                    e.eInputType = ObjectType.DigOutputs;
                    e.lObjectList = new List<int>();
                    e.lObjectList.Add(0x6200);
                    e.lObjectList.Add(0x6220);
                    e.lObjectList.Add(0x6300);
                    e.lObjectList.Add(0x6320);
                    _lOutputDeviceProfiles.Add(e);

                    e.eInputType = ObjectType.AnaOutputs;
                    e.lObjectList = new List<int>();
                    e.lObjectList.Add(0x6411);
                    _lOutputDeviceProfiles.Add(e);
                }
                return _lOutputDeviceProfiles;
            }
        }
    }
}
