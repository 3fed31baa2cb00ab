// Part of the stand-in for the platform: ArrayHelper, helper functions for arrays.
using System;

namespace PELTELOR.ElreVia.Utilities
{
    public static class ArrayHelper
    {
        /// <summary>True if both arrays are null, or have the same length and equal items.</summary>
        public static bool Equals<T>(T[] a, T[] b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (a == null || b == null || a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (!object.Equals(a[i], b[i]))
                    return false;
            }
            return true;
        }
    }
}
