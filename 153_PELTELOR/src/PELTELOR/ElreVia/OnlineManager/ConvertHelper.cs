using PELTELOR.ElreVia.Utilities;
using System;
using System.IO;

namespace PELTELOR.ElreVia.OnlineManager
{
    /// <summary>
    /// Helping methods for converting the elrevia macros to custom types defined in plg/ax files.
    /// </summary>
    internal class ConvertHelper
    {
        #region private member variables

        /// <summary>
        /// Endianess
        /// </summary>
        private bool _bMotorola;

        #endregion

        #region constructors

        /// <summary>
        /// Default constructor for ConvertHelper class
        /// </summary>
        ///  <param name="bMotorola"> Endianess</param>
        public ConvertHelper(bool bMotorola)
        {
            _bMotorola = bMotorola;
        }
        #endregion
        #region public member functions

        /// <summary>
        /// Converts the id that is shown in the device into a number that can be used in the compact download.
        /// </summary>
        /// <param name="stId">the id defined in the controller</param>
        /// <returns>number that is used to compare in the device.</returns>
        public uint ConvertIdToNumber(string stId)
        {
            // Spaces are removed, leading zeros are stripped, and the rest is parsed as hex, so
            // "00 1A 2B" becomes "1A2B", which is 0x1A2B (6699). There is no catch here: a null
            // id, non-hex text, or more than eight digits throws to the caller. An id of only
            // zeros (empty after trimming) gives 0.
            string stHex = stId.Replace(" ", string.Empty).
                                                                 TrimStart(new char[] { '0' });
            return Convert.ToUInt32(stHex.Length == 0 ? "0" : stHex, 16);
        }

        /// <summary>
        /// Converts a version string x.x.x.x into a number which is used within the compact download
        /// </summary>
        /// <param name="stVersion"> the version (e.g. 1.2.34.1234)</param>
        /// <returns>the version as number.</returns>
        public uint ConvertVersionToNumber(string stVersion)
        {
            uint uiVersion = 0;
            try
            {
                string[] aVersions = stVersion.Split('.');

                byte bVersion1 = byte.Parse(aVersions[0]);
                byte bVersion2 = byte.Parse(aVersions[1]);
                byte bVersion3 = byte.Parse(aVersions[2]);
                byte bVersion4 = byte.Parse(aVersions[3]);

                uiVersion = (uint)bVersion1 << 24 |
                            (uint)bVersion2 << 16 |
                            (uint)bVersion3 << 8 |
                            (uint)bVersion4;
            }
            catch
            {
                uiVersion = 0;
            }
            return uiVersion;
        }

        /// <summary>
        /// Method to write an uint32 using the endianess defined in the devices
        /// </summary>
        /// <param name="writer">the binarywriter</param>
        /// <param name="uiValue">the value to write</param>
        public void WriteUint32(BinaryWriter writer, uint uiValue)
        {
            writer.Write(ConvertUint32(uiValue));
        }

        /// <summary>
        /// Method to write an uint16 using the endianess defined in the devices
        /// </summary>
        /// <param name="writer">the binarywriter</param>
        /// <param name="usValue">the value to write</param>
        public void WriteUint16(BinaryWriter writer, ushort usValue)
        {
            writer.Write(ConvertUint16(usValue));
        }

        /// <summary>
        /// method to convert an uint32 value with the corresponding endianess
        /// </summary>
        /// <param name="uiValue">value to convert</param>
        /// <returns>byte array to write</returns>
        public byte[] ConvertUint32(uint uiValue)
        {
            // BitConverter.GetBytes emits the host's byte order. The device byte order therefore
            // comes only from the Swap call, which depends on _bMotorola.
            Swapper swap = new Swapper(_bMotorola);
            
            uiValue = swap.Swap(uiValue);
            return BitConverter.GetBytes(uiValue);
        }

        /// <summary>
        /// method to convert an uint16 value with the corresponding endianess
        /// </summary>
        /// <param name="usValue">value to convert</param>
        /// <returns>byte array to write</returns>
        public byte[] ConvertUint16(ushort usValue)
        {
            // Same as the 32-bit case, with two bytes.
            Swapper swap = new Swapper(_bMotorola);
            usValue = swap.Swap(usValue);
            return BitConverter.GetBytes(usValue);
        }

        /// <summary>
        /// method to convert an byte array.
        /// </summary>
        /// <param name="abByte">the byte array</param>
        /// <returns>the swapped byte array</returns>
        public static byte[] SwapByteArray(byte[] abByte)
        {
            // This always reverses the whole array, whatever the endianness flag is: {1,2,3,4}
            // becomes {4,3,2,1}. An empty array gives an empty array.
            byte[] abSwapByte = new byte[abByte.Length];
            int n = 0;
            for (int i = abByte.Length - 1; n < abByte.Length; i--, n++)
            {
                abSwapByte[i] = abByte[n];
            }
            return abSwapByte;
        }
        #endregion
     
    }
}
