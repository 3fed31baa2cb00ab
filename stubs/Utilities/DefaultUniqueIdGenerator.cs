// Part of the stand-in for the platform: the base of the objects' unique id generators (ids of
// lines, elements and other items within an object).
using System.Collections.Generic;
using System.Globalization;

namespace PELTELOR.ElreVia.Utilities
{
    /// <summary>
    /// Gives ids counting up from 1, skipping the ids used elsewhere. Its stored state is the counter;
    /// the used ids are told again (Use) by the items loaded with it.
    /// </summary>
    public class DefaultUniqueIdGenerator
    {
        private long _nNext = 1;
        private readonly HashSet<long> _used = new HashSet<long>();

        public void Reset()
        {
            _nNext = 1;
            _used.Clear();
        }

        public long GetNext(bool bUpdateCounter)
        {
            long nId = _nNext;
            while (_used.Contains(nId))
                nId++;
            if (bUpdateCounter)
            {
                _used.Add(nId);
                _nNext = nId + 1;
            }
            return nId;
        }

        public void Use(long nId)
        {
            _used.Add(nId);
        }

        public bool IsUsed(long nId)
        {
            return _used.Contains(nId);
        }

        /// <summary>Sets the counter back; the ids marked used stay used.</summary>
        public void RestoreFromString(string stState)
        {
            long nNext;
            if (long.TryParse(stState, NumberStyles.Integer, CultureInfo.InvariantCulture, out nNext) && nNext > 0)
                _nNext = nNext;
        }

        public string StoreToString()
        {
            return _nNext.ToString(CultureInfo.InvariantCulture);
        }
    }
}
