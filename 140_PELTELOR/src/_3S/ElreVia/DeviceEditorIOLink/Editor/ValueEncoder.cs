/*
 * Converts between .NET values and the big-endian raw byte arrays held by a VariableInstance, in
 * both directions. encodeObject picks an encoder from the boxed runtime type of the value and
 * stores the bytes with SetRawValue, while decodeObject picks a decoder from the instance's IODD
 * datatype and reads GetRawValue. Integers are sized by ByteLength and BitLength, floats are four
 * bytes, strings are UTF-8 or ASCII, and time and time span values are eight bytes: whole seconds
 * followed by a 32-bit fraction of a second. Every multi-byte path reverses between BitConverter's
 * little-endian order and the big-endian raw order.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
    internal static class ValueEncoder
    {
        /// <summary>
        /// Keeps only the low ByteLength bytes of the value, most significant first, so ByteLength
        /// must not exceed the eight bytes GetBytes returns. Example: 0x1234 with ByteLength 2
        /// gives 0x34,0x12 from GetBytes and 0x12,0x34 as the raw value.
        /// </summary>
        private static void encodeULong(ulong value, VariableInstance variableInst)
        {
            byte[] encoded = new byte[variableInst.ByteLength];
            byte[] littleEndianBytes = BitConverter.GetBytes(value);

            //SDCI is big endian
            for (int i = 0; i < variableInst.ByteLength; i++)
            {
                encoded[i] = littleEndianBytes[variableInst.ByteLength - 1 - i];
            }

            variableInst.SetRawValue(encoded);
        }
        /// <summary>
        /// Truncates like encodeULong, then clears the unused top bits of the first byte so that
        /// the ones of a negative two's-complement value stay within BitLength. Example: -1 with
        /// BitLength 12 and ByteLength 2 gives FF FF, then bitsOvr is 4 and the result is 0F FF.
        /// </summary>
        private static void encodeLong(long value, VariableInstance variableInst)
        {
            byte[] encoded = new byte[variableInst.ByteLength];
            byte[] littleEndianBytes = BitConverter.GetBytes(value); //long is 8 byte

            //long is little endian
            //only fill the bytes of variableInst.ByteLength
            for (int i = 0; i < variableInst.ByteLength; i++)
            {
                encoded[i] = littleEndianBytes[variableInst.ByteLength - 1 - i];
            }

            //if bitlength not a multiple of 8 the bits over the length need to be set to zero:
            int bitsOvr = variableInst.BitLength % 8;
            if (bitsOvr != 0) //it is guaranteed that variableInst.BitLength is greater 0
            {
                // The shift and the complement are done in int and the cast keeps the low byte:
                // ~(0xFF << 4) is 0xFFFFF00F, so the mask is 0x0F.
                byte mask = (byte)~(0xFF << bitsOvr);
                encoded[0] &= mask;
            }

            variableInst.SetRawValue(encoded);
        }
        /// <summary>
        /// Always writes four bytes in big-endian IEEE 754 order, whatever ByteLength says.
        /// </summary>
        private static void encodeFloat(float value, VariableInstance variableInst)
        {
            byte[] encoded = BitConverter.GetBytes(value);
            variableInst.SetRawValue(getReversedArray(encoded));
        }
        /// <summary>
        /// Stores the array as given, without checking its length against ByteLength.
        /// </summary>
        private static void encodeByteArray(byte[] value, VariableInstance variableInst)
        {
            variableInst.SetRawValue(value);
        }
        /// <summary>
        /// Datatype must be a StringT, otherwise the cast gives null and reading Encoding throws.
        /// Any encoding other than UTF8 falls back to ASCII, which replaces characters outside
        /// ASCII with '?'. The raw value is exactly the encoded bytes, with no terminating zero
        /// added; decodeString also stops at the end of the array, so it reads such a value in
        /// full.
        /// </summary>
        private static void encodeString(string value, VariableInstance variableInst)
        {
            IODD_generic.StringT datatype = variableInst.Datatype as IODD_generic.StringT;
            Encoding encoding = null;
            if (datatype.Encoding == IODD_generic.StringEncoding.UTF8)
                encoding = new UTF8Encoding();
            else
                encoding = new ASCIIEncoding();

            variableInst.SetRawValue(encoding.GetBytes(value));
        }
        /// <summary>
        /// Writes the whole seconds since an epoch into bytes 0-3 and the fraction of a second,
        /// scaled to 0..UInt32.MaxValue, into bytes 4-7, both big-endian. Values before the second
        /// epoch count from 1900-01-01, later ones from 2036-02-07 06:28:16, and decodeDateTime
        /// picks the epoch again from the seconds word.
        /// </summary>
        private static void encodeDateTime(DateTime value, VariableInstance variableInst)
        {
            byte[] encoded = new byte[8];
            byte[] wordBytes;

            DateTime datetimeLow = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime datetimeHigh = new DateTime(2036, 2, 7, 6, 28, 16);

            long difference;

            if (value < datetimeHigh)
            {
                difference = value.Ticks - datetimeLow.Ticks;
            }
            else
            {
                difference = value.Ticks - datetimeHigh.Ticks;
            }

            // Example: 1900-01-01 00:00:01.5 gives a difference of 15,000,000 ticks, so high is 1
            // and fractionTicks is 5,000,000.
            uint high = (uint)(difference / TimeSpan.TicksPerSecond);
            wordBytes = getReversedArray(BitConverter.GetBytes(high));
            wordBytes.CopyTo(encoded, 0);

            long fractionTicks = difference % TimeSpan.TicksPerSecond;
            // The long product stays in range because fractionTicks is below 10,000,000; dividing
            // as double keeps the half for the rounding below.
            double scaledFraction = fractionTicks * UInt32.MaxValue / (double)TimeSpan.TicksPerSecond;

            // Continuing the example, 5,000,000 * 4294967295 / 10,000,000 is 2147483647.5, which
            // rounds away from zero to 2147483648, so bytes 4-7 are 80 00 00 00.
            uint low = (uint)Math.Round(scaledFraction, MidpointRounding.AwayFromZero);
            wordBytes = getReversedArray(BitConverter.GetBytes(low));
            wordBytes.CopyTo(encoded, 4);

            variableInst.SetRawValue(encoded);
        }
        /// <summary>
        /// Uses the same eight-byte layout as encodeDateTime, with the top bit of byte 0 as a sign.
        /// A negative span is negated first, so both words hold its magnitude.
        /// </summary>
        private static void encodeTimeSpan(TimeSpan value, VariableInstance variableInst)
        {
            byte[] encoded = new byte[8];
            byte[] wordBytes;

            byte firstBit = 0;
            if (value.Ticks < 0)
            {
                firstBit = 0x80;//this bit represents a sign
                value = value.Negate();
            }

            // The cast drops the fraction, which is written separately below. The sign bit ORed in
            // next shares byte 0 with the seconds, so spans of 2^31 seconds or more would overlap
            // it.
            uint high = (uint)value.TotalSeconds;
            wordBytes = getReversedArray(BitConverter.GetBytes(high));
            wordBytes.CopyTo(encoded, 0);
            encoded[0] |= firstBit;

            long fractionTicks = value.Ticks % TimeSpan.TicksPerSecond;
            // The fraction is truncated here, not rounded as in encodeDateTime. Example: -2.25 s
            // gives bytes 0x80 0x00 0x00 0x02, and a fraction of 2,500,000 * 4294967295 /
            // 10,000,000 truncated to 1073741823. The product stays within long range because
            // fractionTicks is under 10,000,000.
            uint low = (uint)(fractionTicks * UInt32.MaxValue / TimeSpan.TicksPerSecond);
            wordBytes = getReversedArray(BitConverter.GetBytes(low));
            wordBytes.CopyTo(encoded, 4);

            variableInst.SetRawValue(encoded);
        }
        /// <summary>
        /// Dispatch is on the exact boxed type, so an int, a double or any unlisted type reaches
        /// the exception, and a null value fails there at GetType. Callers therefore pass integers
        /// as long or ulong and numbers as float.
        /// </summary>
        public static void encodeObject(object value, VariableInstance variableInst)
        {
            if (value is long)
            {
                encodeLong((long)value, variableInst);
            }
            else if (value is ulong)
            {
                encodeULong((ulong)value, variableInst);
            }
            else if (value is float)
            {
                encodeFloat((float)value, variableInst);
            }
            else if (value is string)
            {
                encodeString((string)value, variableInst);
            }
            else if (value is byte[])
            {
                encodeByteArray((byte[])value, variableInst);
            }
            else if (value is DateTime)
            {
                encodeDateTime((DateTime)value, variableInst);
            }
            else if (value is TimeSpan)
            {
                encodeTimeSpan((TimeSpan)value, variableInst);
            }
            else
            {
                throw new Exception("Unexpected variable type: " + value.GetType().ToString());
            }
        }

        /// <summary>
        /// Reverses the raw bytes to little-endian and zero-pads them to eight, so a short unsigned
        /// value reads as its plain magnitude. An empty raw value gives 0, and more than eight
        /// bytes make CopyTo throw. Example: raw 01 00 becomes 00 01 plus padding, which reads as
        /// 256.
        /// </summary>
        private static ulong decodeULong(VariableInstance variableInst)
        {
            byte[] encoded = getReversedArray(variableInst.GetRawValue());

            //expand buffer to 8 byte long -> for BitConverter needed
            byte[] paddedBytes = new byte[8];
            encoded.CopyTo(paddedBytes, 0);

            return BitConverter.ToUInt64(paddedBytes,0);
        }
        /// <summary>
        /// Sign-extends a BitLength-wide two's-complement value to 64 bits. After the reversal the
        /// last byte is the most significant raw byte, and the sign is its bit at BitLength % 8 -
        /// 1, or bit 7. For a negative value, that byte's upper bits and all padding bytes become
        /// ones. The OR works on the reversed clone, so the stored raw value is untouched. Example:
        /// raw 0F FF with BitLength 12 gives sign mask 0x08, which is set, and extension 0xF8 turns
        /// 0x0F into 0xFF, so all bytes read as -1.
        /// </summary>
        private static long decodeLong(VariableInstance variableInst)
        {
            byte[] encoded = getReversedArray(variableInst.GetRawValue());
            byte[] prepared;

            //initialize sign bit with highest bit substract by one, because the bitlength is an additive component
            int signBitIndex = (variableInst.BitLength % 8) - 1;
            if (signBitIndex == -1) signBitIndex = 7; // if bitlength is a multiple of 8 then no substraction

            byte signBitForEachByte = (byte)(1 << signBitIndex); //byte to check if negative
            byte signExtensionForEachByte = (byte)(0xFF << signBitIndex); //byte to extend signed bit

            //if isNegative true all bits until the last byte must be set to one ( two complement )
            bool isNegative = (encoded[encoded.Length - 1] & signBitForEachByte) > 0;
            if (isNegative)
            {
                encoded[encoded.Length - 1] |= signExtensionForEachByte;
                prepared = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
            }
            else
            {
                prepared = new byte[8];
            }
            encoded.CopyTo(prepared, 0);

            return BitConverter.ToInt64(prepared,0);
        }
        /// <summary>
        /// Reverses the big-endian raw bytes back to BitConverter order; fewer than four bytes make
        /// ToSingle throw.
        /// </summary>
        private static float decodeFloat(VariableInstance variableInst)
        {
            byte[] encoded = getReversedArray(variableInst.GetRawValue());
            return BitConverter.ToSingle(encoded, 0);
        }
        /// <summary>
        /// Anything after the first zero byte is dropped. The encoding choice mirrors encodeString,
        /// so Datatype must be a StringT here as well.
        /// </summary>
        private static string decodeString(VariableInstance variableInst)
        {
            byte[] encoded = variableInst.GetRawValue();

            //find string terminator in array, by end of array or index of terminating char
            //string shall be null terminated -> see specification
            int i = 0;
            while (true)
            {
                //break if end is reached
                if (i >= encoded.Length)
                    break;

                if (encoded[i] == 0) //0 is the terminating character
                    break;

                i++;
            }
            //copy string without terminator
            byte[] stringBytes = new byte[i];
            Array.Copy(encoded, stringBytes, i);

            IODD_generic.StringT datatype = variableInst.Datatype as IODD_generic.StringT;
            Encoding encoding;
            if (datatype.Encoding == IODD_generic.StringEncoding.UTF8)
                encoding = new UTF8Encoding();
            else
                encoding = new ASCIIEncoding();

            return encoding.GetString(stringBytes);
        }
        /// <summary>
        /// Returns the array from GetRawValue as is, without making a copy of its own.
        /// </summary>
        private static byte[] decodeOctetString(VariableInstance variableInst)
        {
            return variableInst.GetRawValue();
        }
        /// <summary>
        /// Reverses encodeDateTime: it reads the two big-endian words, turns the fraction back into
        /// rounded ticks and adds the whole seconds. Example: raw 00 00 00 01 80 00 00 00 gives
        /// high 1 and low 2147483648. The fraction is 5,000,000.0012 ticks, rounded to 5,000,000,
        /// for 15,000,000 ticks in all. Because 1 is below the constant, these ticks are added to
        /// the 2036 epoch.
        /// </summary>
        private static DateTime decodeDateTime(VariableInstance variableInst)
        {
            byte[] encoded = variableInst.GetRawValue();
            byte[] wordBytes = new byte[4];

            //copy seconds, they are stored in inverse order
            for (int i = 3; i >= 0; i--)
            {
                wordBytes[i] = encoded[3 - i];
            }
            uint high = BitConverter.ToUInt32(wordBytes, 0);
   
            //copy fraction, also stored in inverse order
            for (int i = 3; i >= 0; i--)
            {
                wordBytes[i] = encoded[7 - i];
            }
            uint low = BitConverter.ToUInt32(wordBytes, 0);
                 
            double fractionTicks = low * TimeSpan.TicksPerSecond / (double)UInt32.MaxValue;
            long ticks = (long)Math.Round(fractionTicks, MidpointRounding.AwayFromZero);
            ticks += high * TimeSpan.TicksPerSecond;

            DateTime datetimeLow;
            if (high < 2650752000) //counted from 7.2.2036 6:28:16
            {
                datetimeLow = new DateTime(2036, 2, 7, 6, 28, 16);
            }
            else //counted from 1.1.1900
            {
                datetimeLow = new DateTime(1900, 1, 1, 0, 0, 0);
            }

            return datetimeLow.AddTicks(ticks);
        }
        /// <summary>
        /// Reads the sign from the top bit of byte 0, masks it out of the seconds, rebuilds the
        /// magnitude as decodeDateTime does and negates it last. Example: 80 00 00 02 40 00 00 00
        /// gives high 2 and low 1073741824, which is about 2,500,000.0006 ticks, rounded to
        /// 2,500,000. That makes 2.25 s, negated to -2.25 s. The rounding also turns
        /// encodeTimeSpan's truncated 1073741823 back into 2,500,000.
        /// </summary>
        private static TimeSpan decodeTimeSpan(VariableInstance variableInst)
        {
            byte[] encoded = variableInst.GetRawValue();
            byte[] wordBytes = new byte[4];

            //decode high byte
            Array.Copy(encoded, 0, wordBytes, 0, 4);
            Array.Reverse(wordBytes);
            // After the reversal, wordBytes[3] is raw byte 0, which carries the sign bit.
            wordBytes[3] &= 0x7F;//delete the sign bit form value
            uint high = BitConverter.ToUInt32(wordBytes, 0);

            //decode low byte
            Array.Copy(encoded, 4, wordBytes, 0, 4);
            Array.Reverse(wordBytes);
            uint low = BitConverter.ToUInt32(wordBytes, 0);

            double fractionTicks = low * TimeSpan.TicksPerSecond / (double)UInt32.MaxValue;
            long ticks = (long)Math.Round(fractionTicks, MidpointRounding.AwayFromZero);
            ticks += high * TimeSpan.TicksPerSecond;

            TimeSpan result = TimeSpan.FromTicks(ticks);

            if ((encoded[0] & 0x80) > 0)//retrieve sign bit
                result = result.Negate();

            return result;
        }
        /// <summary>
        /// The decoder is chosen from the IODD datatype, not from the stored bytes. Complex
        /// datatypes return null, so callers must handle null, and booleans come back as a ulong
        /// from decodeULong rather than as a bool.
        /// </summary>
        public static object decodeObject(VariableInstance variableInst)
        {
            if (variableInst.Datatype is IODD_generic.ComplexDatatypeT)
            {
                return null;
            }
            else if (variableInst.Datatype is IODD_generic.IntegerT)
            {
                return decodeLong(variableInst);
            }
            else if (variableInst.Datatype is IODD_generic.UIntegerT)
            {
                return decodeULong(variableInst);
            }
            else if (variableInst.Datatype is IODD_generic.Float32T)
            {
                return decodeFloat(variableInst);
            }
            else if (variableInst.Datatype is IODD_generic.BooleanT)
            {
                return decodeULong(variableInst);
            }
            else if (variableInst.Datatype is IODD_generic.OctetStringT)
            {
                return decodeOctetString(variableInst);
            }
            else if (variableInst.Datatype is IODD_generic.StringT)
            {
                return decodeString(variableInst);
            }
            else if (variableInst.Datatype is IODD_generic.TimeT)
            {
                return decodeDateTime(variableInst);
            }
            else if (variableInst.Datatype is IODD_generic.TimeSpanT)
            {
                return decodeTimeSpan(variableInst);
            }
            else
            {
                throw new Exception("Unexpected variable type: " + variableInst.Datatype.GetType().ToString());
            }
        }

        /// <summary>
        /// Clones the array before reversing it, so the array passed in keeps its order.
        /// </summary>
        private static byte[] getReversedArray(byte[] array)
        {
            byte[] reversedArray = (byte[])array.Clone();
            Array.Reverse(reversedArray);
            return reversedArray;
        }
    }
}
