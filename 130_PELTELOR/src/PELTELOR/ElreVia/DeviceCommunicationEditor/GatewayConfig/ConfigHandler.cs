/*
 * Reads, writes, checks and removes configuration entries on an online device, each entry
 * addressed by a component key and an item key. The instance methods take both keys from a
 * ConfigItem and pass them, with the stored device, to the static methods. Every static method
 * sends one service request: a complex tag 129 holding the component key in data tag 16 and the
 * item key in data tag 17, both ASCII and padded with fill byte 0. A reply counts only when its
 * header carries command group 0x86 and the request's command number, and its tag 1 starts with a
 * ushort status where 0 means success.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
    /// <summary>
    /// handles the access to the plc
    /// </summary>
    public class ConfigHandler
    {
        IOnlineDevice5 _device;

        /// <summary>
        /// The device is kept for the object's lifetime, and every instance method sends its
        /// request to it.
        /// </summary>
        public ConfigHandler(IOnlineDevice5 device)
        {
            _device = device;
        }

        /// <summary>
        /// Returns the stored text, or null when the reply does not match or its status is nonzero,
        /// so a missing entry and a failed request look the same to the caller.
        /// </summary>
        public string readValue(ConfigItem configItem)
        {
            string stComponent = configItem.ComponentKey;
            string stItem = configItem.ItemKey;
            string sSetting = ReadConfigString(_device, stComponent, stItem);
            return sSetting;
        }

        /// <summary>
        /// Returns 0 both for a stored 0 and for a missing entry or a failed request; CheckExists
        /// sends the same request and can tell these cases apart.
        /// </summary>
        public int readIntValue(ConfigItem configItem)
        {
            string stComponent = configItem.ComponentKey;
            string stItem = configItem.ItemKey;
            int sSetting = ReadConfigInt(_device, stComponent, stItem);
            return sSetting;

        }

        public void writeValue(ConfigItem configItem, string value)
        {
            string stComponent = configItem.ComponentKey;
            string stItem = configItem.ItemKey;
            // A null value removes the entry instead of writing it, so Save(null) deletes. The
            // ushort status from either static call is dropped, so callers of writeValue never see
            // a failure.
            if (value != null)
                WriteConfigString(_device, stComponent, stItem, value);
            else
            {
                RemoveConfigString(_device, stComponent, stItem);
            }
        }

        public void Delete(ConfigItem configItem)
        {
            string stComponent = configItem.ComponentKey;
            string stItem = configItem.ItemKey;
            RemoveConfigString(_device, stComponent, stItem);
        }

        /// <summary>
        /// Tags other than 1 are skipped, and a tag 1 with a nonzero status does not end the scan,
        /// so a later tag 1 can still supply the value.
        /// </summary>
        public static String ReadConfigString(IOnlineDevice5 onlinedevice, string stComponent, string stItem)
        {
            ITaggedServiceWriter rw = onlinedevice.CreateService(0x6, 0x3);
            IComplexNodeWriter data = rw.AddComplexTag(129);
            IDataNodeWriter dw = data.AddDataTag(16, ContentAlignment.Align42);
            dw.Write(stComponent, Encoding.ASCII);
            dw.AlignWithFillByte(0);
            dw = data.AddDataTag(17, ContentAlignment.Align42);
            dw.Write(stItem, Encoding.ASCII);
            dw.AlignWithFillByte(0);
            IServiceReader reply = onlinedevice.ExecuteService(rw);
            if (reply.Header.CommandGroup == 0x86 && reply.Header.Command == 0x3)
            {
                foreach (IServiceTagReader dr in reply)
                {
                    if (dr.TagId == 1)
                    {
                        ushort error = dr.ReadUShort();
                        if (error == 0)
                        {
                            String setting = dr.ReadString(System.Text.Encoding.ASCII);
                            return setting;
                        }
                    }
                }
            }
            return null;

        }

        /// <summary>
        /// Uses the same request layout as ReadConfigString but with command 0x1, and reads an
        /// Int32 after the status instead of a string.
        /// </summary>
        public static Int32 ReadConfigInt(IOnlineDevice5 onlinedevice, string stComponent, string stItem)
        {
            ITaggedServiceWriter rw = onlinedevice.CreateService(0x6, 0x1);
            IComplexNodeWriter data = rw.AddComplexTag(129);
            IDataNodeWriter dw = data.AddDataTag(16, ContentAlignment.Align42);
            dw.Write(stComponent, Encoding.ASCII);
            dw.AlignWithFillByte(0);
            dw = data.AddDataTag(17, ContentAlignment.Align42);
            dw.Write(stItem, Encoding.ASCII);
            dw.AlignWithFillByte(0);
            IServiceReader reply = onlinedevice.ExecuteService(rw);
            if (reply.Header.CommandGroup == 0x86 && reply.Header.Command == 0x1)
            {
                foreach (IServiceTagReader dr in reply)
                {
                    if (dr.TagId == 1)
                    {
                        ushort error = dr.ReadUShort();
                        if (error == 0)
                        {
                            Int32 setting = dr.ReadInt();
                            return setting;
                        }
                    }
                }
            }
            // Every failure path ends here with 0, which cannot be told apart from a stored 0.
            return 0;
        }

        public bool CheckExists(ConfigItem configItem)
        {
            string stComponent = configItem.ComponentKey;
            string stItem = configItem.ItemKey;
            return CheckExists(_device, stComponent, stItem);
        }

        /// <summary>
        /// Sends exactly the request of ReadConfigInt and returns true as soon as a tag 1 with
        /// status 0 arrives, without reading the value that follows.
        /// </summary>
        public static bool CheckExists(IOnlineDevice5 onlinedevice, string stComponent, string stItem)
        {
            ITaggedServiceWriter rw = onlinedevice.CreateService(0x6, 0x1);
            IComplexNodeWriter data = rw.AddComplexTag(129);
            IDataNodeWriter dw = data.AddDataTag(16, ContentAlignment.Align42);
            dw.Write(stComponent, Encoding.ASCII);
            dw.AlignWithFillByte(0);
            dw = data.AddDataTag(17, ContentAlignment.Align42);
            dw.Write(stItem, Encoding.ASCII);
            dw.AlignWithFillByte(0);
            IServiceReader reply = onlinedevice.ExecuteService(rw);
            if (reply.Header.CommandGroup == 0x86 && reply.Header.Command == 0x1)
            {
                foreach (IServiceTagReader dr in reply)
                {
                    if (dr.TagId == 1)
                    {
                        ushort error = dr.ReadUShort();
                        if (error == 0)
                        {
                            bool setting = true;
                            return setting;
                        }
                    }
                }
            }
            return false;

        }

        /// <summary>
        /// Adds the value as data tag 19 after the two keys. The first tag 1 status is returned
        /// whatever it is, so a nonzero device status passes through unchanged.
        /// </summary>
        public static ushort WriteConfigString(IOnlineDevice5 onlinedevice, string stComponent, string stItem, string stValue)
        {
            ITaggedServiceWriter rw = onlinedevice.CreateService(0x6, 0x4);
            IComplexNodeWriter data = rw.AddComplexTag(129);
            IDataNodeWriter dw = data.AddDataTag(16, ContentAlignment.Align42);
            dw.Write(stComponent, Encoding.ASCII);
            dw.AlignWithFillByte(0);
            dw = data.AddDataTag(17, ContentAlignment.Align42);
            dw.Write(stItem, Encoding.ASCII);
            dw.AlignWithFillByte(0);
            dw = data.AddDataTag(19, ContentAlignment.Align42);
            dw.Write(stValue, Encoding.ASCII);
            dw.AlignWithFillByte(0);
            IServiceReader reply = onlinedevice.ExecuteService(rw);
            if (reply.Header.CommandGroup == 0x86 && reply.Header.Command == 0x4)
            {
                foreach (IServiceTagReader dr in reply)
                {
                    if (dr.TagId == 1)
                    {
                        ushort error = dr.ReadUShort();

                        return error;
                    }
                }
            }
            // Returned when the header does not match or the reply has no tag 1, so callers can
            // tell this case apart from any status the device sends.
            return 65407;
        }

        public static ushort RemoveConfigString(IOnlineDevice5 onlinedevice, string stComponent, string stItem)
        {
            // Carries only the two keys, with command 0x5.
            ITaggedServiceWriter rw = onlinedevice.CreateService(0x6, 0x5);
            IComplexNodeWriter data = rw.AddComplexTag(129);
            IDataNodeWriter dw = data.AddDataTag(16, ContentAlignment.Align42);
            dw.Write(stComponent, Encoding.ASCII);
            dw.AlignWithFillByte(0);
            dw = data.AddDataTag(17, ContentAlignment.Align42);
            dw.Write(stItem, Encoding.ASCII);
            dw.AlignWithFillByte(0);
            IServiceReader reply = onlinedevice.ExecuteService(rw);
            if (reply.Header.CommandGroup == 0x86 && reply.Header.Command == 0x5)
            {
                foreach (IServiceTagReader dr in reply)
                {
                    // Tag 1 must be the first tag of the reply: a first tag other than 1 ends the
                    // method at once with 65407.
                    if (dr.TagId == 1)
                    {
                        ushort error = dr.ReadUShort();
                        // Status 16 is not returned directly and scanning continues. Any
                        // following tag other than 1, or the end of the reply, yields 65407.
                        if (error == 16)
                        {
                            continue;
                        }

                        return error;
                    }
                    else return 65407;
                }
            }
            return 65407;
        }
    }
}
