/*
 * Holds a unit-diagnosis bit number with a text and a help string for each of its set and cleared
 * states.
 */
using System;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    // bits of unit related diagnosis of GSD
    public class DiagBit
    {
        public DiagBit(UInt16 bitNum)
        {
            lBitNum = bitNum;
        }

        public UInt16 lBitNum;
        public string stTextOn;
        public string stHelpOn;
        public string stTextOff;
        public string stHelpOff;
    }
}
