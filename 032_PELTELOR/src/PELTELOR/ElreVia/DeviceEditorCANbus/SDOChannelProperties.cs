/*
 * Value object for one SDO channel setting, with a copy constructor and field-by-field equality.
 */
using System;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    public class SDOChannelProperties
    {
        #region fields
        public bool   bReadOnly;
        public byte   byChannel;
        public bool   bEnabled;
        public UInt16 usNodeID;
        #endregion

        public SDOChannelProperties()  //Konstrucktor 
        {
        }

        /// <summary>
        /// Copies all four fields, so the copy compares equal to its source.
        /// </summary>
        public SDOChannelProperties(SDOChannelProperties obj)
        {
            bReadOnly = obj.bReadOnly;
            byChannel = obj.byChannel;
            bEnabled  = obj.bEnabled;
            usNodeID  = obj.usNodeID;
        }

        /// <summary>
        /// Equal only to another SDOChannelProperties with the same four field values; null or
        /// other types give false.
        /// </summary>
        public override bool Equals(object obj)
        {
            SDOChannelProperties other = obj as SDOChannelProperties;
            if (null != other)
            {
                if (other.bEnabled == this.bEnabled &&
                    other.bReadOnly == this.bReadOnly &&
                    other.byChannel == this.byChannel &&
                    other.usNodeID == this.usNodeID)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // The fields occupy separate bits: bReadOnly bit 0, byChannel bits 1 to 8, bEnabled
            // bit 9 and usNodeID from bit 10. For example, channel 3, enabled and node 5 give 6 ^
            // 512 ^ 5120 = 5638.
            return bReadOnly.GetHashCode() ^ (byChannel << 1) ^ (bEnabled.GetHashCode() << 9) ^ (usNodeID << 10);
        }
    }
}
