// Part of the stand-in for the platform: helpers for enumerations (PELTELOR.ElreVia.Utilities).
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Utilities
{
    public static class EnumHelper
    {
        /// <summary>The single-bit values of the flags enumeration that the value has set.</summary>
        public static IEnumerable<Enum> GetFlags(Enum value)
        {
            ulong bits = Convert.ToUInt64(value);
            foreach (Enum flag in Enum.GetValues(value.GetType()))
            {
                ulong flagBits = Convert.ToUInt64(flag);
                if (flagBits != 0 && (flagBits & (flagBits - 1)) == 0 && (bits & flagBits) == flagBits)
                    yield return flag;
            }
        }
    }
}
