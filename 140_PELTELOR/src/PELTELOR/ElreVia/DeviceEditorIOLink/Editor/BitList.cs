using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
    /// <summary>
    /// Class for representing arbitrary length bitfield's.
    /// </summary>
    class BitList
    {
        private List<bool> items;
        public List<bool> Items
        {
            get { return items; }
            set { items = value; }
        }

        /// <summary>
        /// Building a bitfield from normal bytes.
        /// </summary>
        /// <param name="data">Byte array with data.</param>
        public BitList(byte[] data)
        {
            // Bits are stored most significant first, eight per byte. For example, {0x05} gives
            // five false bits followed by true, false, true.
            Items = new List<bool>();
            foreach (byte b in data)
            {
                for (int i = 7; i >= 0; i--)
                {
                    // Shift binds tighter than &, so this tests b & (1 << i).
                    Items.Add((b & 1 << i) > 0);
                }
            }
        }

        /// <summary>
        /// Create a empty bitfield of given size.
        /// </summary>
        /// <param name="size">Size of bitfield.</param>
        public BitList(int size)
        {
            Items = new List<bool>();
            for (int i = 0; i < size; i++)
                Items.Add(false);
        }

        /// <summary>
        /// Return a byte representation of a bitfield.
        /// </summary>
        /// <param name="index">Start index.</param>
        /// <param name="length">Length. (Counted in bits.)</param>
        public byte[] GetByteRange(int index, int length)
        {
            // GetRange copies, so the padding done by ToByteArray never changes Items. Throws if
            // the range runs past the end.
            return ToByteArray(Items.GetRange(index, length));
        }

        /// <summary>
        /// Set the data for byte range from bitfield.
        /// </summary>
        /// <param name="data">Bitfield. (Must be 8 bits exactly!)</param>
        /// <param name="index">Spot where it should be set.</param>
        /// <param name="length">Length. (Counted in bits.)</param>
        public void SetByteRange(byte[] data, int index, int length)
        {
            BitList bl = new BitList(data);
            // Keeps only the last length bits, the low bits of the last byte. For example, {0x05}
            // with length 3 writes true, false, true at index. A length above 8 * data.Length
            // makes RemoveRange throw.
            bl.Items.RemoveRange(0, bl.Items.Count - length);
            for (int i = 0; i < length; i++)
            {
                Items[index + i] = bl.Items[i];
            }
        }

        /// <summary>
        /// Return a byte array from a bitfield.
        /// </summary>
        /// <param name="b">Bitfield.</param>
        public static byte[] ToByteArray(List<bool> b)
        {
            // Pads at the front, so the value stays right-aligned: true, false, true becomes
            // 00000101, which is {0x05}. The caller's list is modified, and an empty list gives an
            // empty array.
            while (b.Count % 8 != 0)
            {
                b.Insert(0, false);
            }
            byte[] data = new byte[b.Count / 8];

            for (int j = 0; j < data.Length; j++)
            {
                for (int k = 0; k < 8; k++)
                {
                    data[j] |= (byte)(b[j * 8 + k] ? (1 << (7 - k)) : 0);
                }
            }
            return data;
        }
    }
}
