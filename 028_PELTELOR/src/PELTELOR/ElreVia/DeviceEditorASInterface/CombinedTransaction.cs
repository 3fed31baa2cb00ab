/*
 * Classifies a slave by folding its IO code and two ID codes into a 12-bit profile, then mapping
 * that profile to a type group from 1 to 5, or -1 when no group matches. Both GetType overloads go
 * through AssembleProfile, and GetIOBits reuses the same profile to derive input and output
 * counts.
 */
using System;
using PELTELOR.ElreVia.DeviceScan;

namespace PELTELOR.ElreVia.DeviceEditorASInterface
{
    public class CombinedTransaction
    {
        /// <summary>
        /// Profile values use the layout AssembleProfile builds: IO code nibble, then ID nibble,
        /// then ID2 nibble, so 0x7A5 means IO code 7, ID 0xA and ID2 5.
        /// </summary>
        private const ushort S71  = 0x710;
        private const ushort S72  = 0x720;
        private const ushort S73  = 0x730;
        private const ushort S74  = 0x740;
        private const ushort S755 = 0x755;
        private const ushort S7A5 = 0x7a5;
        private const ushort SBA5 = 0xba5;
        private const ushort S7A7 = 0x7a7;
        private const ushort S7AA = 0x7aa;
        private const ushort S7A8 = 0x7a8;
        private const ushort S7A9 = 0x7a9;
        private const ushort S60  = 0x600;
        internal static int GetType(SlaveConfig slaveConfig)
        {
            return GetType(slaveConfig.IoCode, slaveConfig.IdCode0, slaveConfig.IdCode2);
        }
        /// <summary>
        /// Groups are tested against the normalized profile, so IO code 7 with IDs 1 to 4 lands in
        /// group 1 for any ID2: codes 7, 2, 9 give 0x729, truncated to 0x720, which returns 1.
        /// </summary>
        internal static int GetType(byte ioCode, byte id, byte id2)
        {
            ushort profile = AssembleProfile(ioCode, id, id2);
            if (profile == S71 || profile == S72 || profile == S73 || profile == S74)
            {
                return 1;
            }
            if (profile == S755 || profile == S7A5 || profile == SBA5)
            {
                return 2;
            }
            if ( profile == S7A7 || profile == S7AA)
            {
                return 3;
            }
            if (profile == S7A8 || profile == S7A9)
            {
                return 4;
            }
            if (profile == S60)
            {
                return 5;
            }

            return -1;
        }
        /// <summary>
        /// varied ID2 code: 
        ///     I0	Input/Output = 1
	    ///     I1	Input/Output = 2
	    ///     I2	reserved, set to zero
        ///     I3	Input/Output
        /// </summary>
        [Flags]
        private enum Bits : byte { I0 = 0x01, I1 = 0x02, I2 = 0x04, I3 = 0x08}

        private static ushort AssembleProfile(byte ioCode, byte id, byte id2)
        {
// Only the low four bits of each code count, so 0x17 and 0x07 give the same nibble; codes 7, 3, 5
// give 0x735.
ushort profile = (ushort)((ioCode & 15) * 256 + (id & 15) * 16 + (id2 & 15));

            // IO nibble 6 with ID nibble 0 always becomes 0x600, whatever ID2 holds.
            if ( (profile & 0xff0) == 0x600 )
            {
                return 0x600;
            }

// This compares the whole ioCode byte rather than its nibble, so only IO code exactly 7 with ID 1
// to 4 drops the ID2 nibble, e.g. 0x735 becomes 0x730.
if (ioCode == 0x7 && (id >= 1 && id <= 4) )
            {
                // truncate custom id2
                profile &= 0xff0;
            }

            return profile;
        }

        /// <summary>
        /// Only 0x730 and 0x740 read the ID2 flag bits; 0x7A7 and 0x7AA get fixed counts, and any
        /// other profile falls to the last branch with 16 each.
        /// </summary>
        private void GetIOBits(SlaveConfig slaveConfig, out int inputs, out int outputs)
        {
            ushort profile = CombinedTransaction.AssembleProfile(slaveConfig.IoCode, slaveConfig.IdCode0, slaveConfig.IdCode2);

            if (profile == 0x730 || profile == 0x740)
            {
                if (profile == 0x740 && (slaveConfig.IdCode2 & 0xf0) == 0)
                {
                    // invalid id2, full fledaed A/B slave needs 4 inputs and 4 outputs
                    inputs = 4;
                    outputs = 4;
                    return;
                }

                // 7300 - 4DI or 4DO
                // 7330 - 2DI or 2DO
                // 7340 - 0DI or 0DO

                int bits;
                // I1 wins over I0, and the chosen value is multiplied by 4, so ID2 0x1A (I1 and I3
                // set, upper nibble nonzero) on 0x740 gives 16 inputs and 0 outputs.
                if ((slaveConfig.IdCode2 & (int)Bits.I1) == (int)Bits.I1)
                {
                    bits = 4;
                }
                else if ((slaveConfig.IdCode2 & (int)Bits.I0) == (int)Bits.I0)
                {
                    bits = 2;
                }
                else
                {
                    bits = 0;
                }

                // if Id2.I3 == 1 input, otherwise output
                bool is_input = (slaveConfig.IdCode2 & (int)Bits.I3) == (int)Bits.I3;
                if (is_input)
                {
                    inputs = bits * 4;
                    outputs = 0;
                }
                else
                {
                    inputs = 0;
                    outputs = bits * 4;
                }
            }
            else if (profile == 0x7A7)
            {
                inputs = 4;
                outputs = 4;
            }
            else if (profile == 0x7AA)
            {
                inputs = 8;
                outputs = 8;
            }
            else
            {
                // profile 0x7a5, 0x7a8, 0x7a9 and 0xba5
                inputs = 16;
                outputs = 16;
            }
        }
    }
}
