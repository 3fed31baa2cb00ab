/*
 * Scans 0x1400–0x15FF for receive PDO communication objects and 0x1800–0x19FF for transmit ones.
 * Each object that PDOObject.ReadFromOD accepts is stored in a list sorted by index, and the
 * number read is counted. The GetNextFree methods use those sorted lists to find the lowest unused
 * index above the range start.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary
{
    public class PDOInfo
    {
        public uint uiNrOfTxPDOs;
        /// <summary>
        /// Counts every index scanned, not only occupied ones. It is reset to 0 when no PDO was
        /// found.
        /// </summary>
        public uint uiNrOfTxPDOsWithGaps;
        public SortedList<uint, PDOObject> lTxPDOList;
        public uint uiNrOfRxPDOs;
        public uint uiNrOfRxPDOsWithGaps;
        public SortedList<uint, PDOObject> lRxPDOList;

        public PDOInfo(CANObjectDictionary OD)
        {
            uiNrOfRxPDOs = 0;
            uiNrOfTxPDOs = 0;
            uiNrOfRxPDOsWithGaps = 0;
            uiNrOfTxPDOsWithGaps = 0;

            lRxPDOList = new SortedList<uint, PDOObject>();
        
            //collect RPDOs
            for (uint i = 0x1400; i <= 0x15FF; i++)
            {
                IODObject oRPDOParamObj = OD.GetObject(i);

                // An object that exists but fails ReadFromOD is neither listed nor counted.
                if (oRPDOParamObj != null)
                {
                    PDOObject oRPDO = new PDOObject();
                    if (oRPDO.ReadFromOD(OD, i))
                    {
                        lRxPDOList.Add(i, oRPDO);
                        uiNrOfRxPDOs++;
                    }
                }
                
                // Incremented for all 512 indexes 0x1400–0x15FF, so it ends at 512 whenever at
                // least one RPDO was read.
                uiNrOfRxPDOsWithGaps++;
            }

            if (uiNrOfRxPDOs == 0)
                uiNrOfRxPDOsWithGaps = 0;

            //collect TPDOs
            lTxPDOList = new SortedList<uint, PDOObject>();
            for (uint i = 0x1800; i <= 0x19FF; i++)
            {
                // An exception at one index skips both counters for that index and moves on to the
                // next index.
                try
                {
                    IODObject oTPDOParamObj = OD.GetObject(i);

                    if (oTPDOParamObj != null)
                    {
                        PDOObject oTPDO = new PDOObject();
                        if (oTPDO.ReadFromOD(OD, i))
                        {
                            lTxPDOList.Add(i, oTPDO);
                            uiNrOfTxPDOs++;
                        }
                    }
                    uiNrOfTxPDOsWithGaps++;
                }
                catch
                {
                    //we don't care if we can read the objects or not at this moment
                }
            }

            if (uiNrOfTxPDOs == 0)
                uiNrOfTxPDOsWithGaps = 0;
        }

        /// <summary>
        /// Walks the sorted list from 0x1400 and stops at the first break in the sequence. For
        /// entries 0x1400, 0x1401 and 0x1403 it returns 0x1402. An empty list returns 0x1400.
        /// </summary>
        public uint GetNextFreeRxPDOIdx()
        {
            uint uiReturnValue = 0x1400;

            foreach (KeyValuePair<uint, PDOObject> kvp in lRxPDOList)
            {
                PDOObject pdo = kvp.Value;
                if (pdo.uiIndex == uiReturnValue)
                    uiReturnValue++;
                else
                    break;
            }

            return uiReturnValue;
        }

        /// <summary>
        /// Same contiguous-sequence search as GetNextFreeRxPDOIdx, starting from 0x1800.
        /// </summary>
        public uint GetNextFreeTxPDOIdx()
        {
            uint uiReturnValue = 0x1800;

            foreach (KeyValuePair<uint, PDOObject> kvp in lTxPDOList)
            {
                PDOObject pdo = kvp.Value;
                if (pdo.uiIndex == uiReturnValue)
                    uiReturnValue++;
                else
                    break;
            }

            return uiReturnValue;
        }
    }
}
