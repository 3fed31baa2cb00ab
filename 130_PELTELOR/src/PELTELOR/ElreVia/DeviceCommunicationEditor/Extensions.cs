/*
 * Helpers for the device communication editor: copying an untyped ArrayList into a typed list,
 * laying a string over a character mask, and splitting a 32-bit value into its two 16-bit halves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    static class Extensions
    {
        /// <summary>
        /// Mask for ticket ids: each 'A' takes the next input character and each '-' is a fixed
        /// separator.
        /// </summary>
        public static readonly string TICKET_MASK_STRING = "AAAAA-AAAAA-AAAAA-AAAAA-AAAAA";
        public static IList<T> ToList<T>(this ArrayList arrayList)
        {
            LList<T> list = new LList<T>(arrayList.Count);
            // The foreach casts each element to T, so an element of another type throws
            // InvalidCastException.
            foreach (T item in arrayList)
            {
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Walks the mask once, so the result never has more characters than the mask. With mask
        /// "AA-AA", "abcd" gives "ab-cd", "ab-cd" gives "ab-cd", and "ab" gives "ab-".
        /// </summary>
        public static string FormatWithMask(this string input, string mask)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            string stOutput = string.Empty;

            int j = 0;

            foreach (char ch in mask)
            {
                if (ch == 'A')
                {
                    if (j < input.Length)
                    {
                        stOutput += input[j];
                        j++;
                    }
                }
                else if (j < input.Length && ch == input[j])
                {
                    stOutput += ch;
                    j++;
                }
                else
                {
                    // Literal mask characters are written even after the input runs out. Input
                    // beyond the mask's 'A' slots is dropped.
                    stOutput += ch;
                }
            }
            return stOutput;
        }

        /// <summary>
        /// For example, 0x12345678 gives 0x1234 here and 0x5678 from GetLowWord.
        /// </summary>
        public static ushort GetHighWord(this uint uintValue)
        {
            return (ushort)(uintValue >> 16);
        }

        public static ushort GetLowWord(this uint uintValue)
        {
            return (ushort)(uintValue & 0x0000FFFF);
        }
    }
}
