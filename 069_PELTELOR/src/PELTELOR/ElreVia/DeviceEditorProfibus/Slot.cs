/*
 * Describes slots and the modules each one may hold, and collects slots so they can be read back
 * ordered by number. A slot lists its allowed modules either explicitly or as the range from lMin
 * to lMax.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
    public class Slot
    {
        public long lNumber;
        public string stSlotName;
        public long[] lValues;

        internal List<long> GetPossibleModules()
        {
            long[] values;
            // An explicit list wins; lMin and lMax are read only when lValues is null. With lMin 3
            // and lMax 5 the candidates are 3, 4 and 5.
            if (lValues != null)
            {
                values = lValues;
            }
            else
            {
                values = new long[lMax - lMin + 1];
                for (long value = lMin; value <= lMax; value++)
                {
                    values[value - lMin] = value;
                }
            }
            List<long> retVal = new List<long>();
            foreach (long value in values)
            {
                // Drops repeats and keeps first-seen order, so {4, 2, 4} yields [4, 2].
                if (!retVal.Contains(value))
                {
                    retVal.Add(value);
                }
            }
            return retVal;
        }

        public long lDefaultModule = -1;
        public long lMin = -1; //only used if equidistant
        public long lMax = -1; //only used if equidistant
    }

    public class SlotDefinition
    {
        public void AddSlot(Slot slot)
        {
            _alSlots.Add(slot);
        }

        public Slot[] GetSlots()
        {
            // Sorts the stored list in place on every call before copying it. Slots with equal
            // numbers keep no guaranteed order.
            _alSlots.Sort(new SlotComparer());
            Slot[] slots = new Slot[_alSlots.Count];
            _alSlots.CopyTo(slots);
            return slots;
        }

        class SlotComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                Slot xs = x as Slot;
                Slot ys = y as Slot;
                // Null or non-Slot entries make the sort throw ArgumentException.
                if (xs == null || ys == null)
                {
                    throw new ArgumentException();
                }
                if (xs.lNumber < ys.lNumber) return -1;
                if (xs.lNumber == ys.lNumber) return 0;
                return 1;
            }
        }

        ArrayList _alSlots = new ArrayList();
    }

}
