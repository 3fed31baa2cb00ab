namespace PELTELOR.ElreVia.Ethercat
{
	using System;
	using System.IO;
	using System.Text.RegularExpressions;
	using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.Core;

	public static class ConvertHelper
	{
		#region EtherCAT

		/// <summary>
		/// The number that the text gives: an IEC literal ("16#1A00", "UINT#5") through the converter,
		/// else a decimal or "0x"/"#x" hex number. False (and 0) where it is none or out of range.
		/// </summary>
		private static bool ConvertToInteger(IConverterFromIEC converter, string stValue, long lMin, long lMax, out long lValue)
		{
			lValue = 0;
			if (string.IsNullOrEmpty(stValue))
				return false;
			string st = stValue.Trim();
			long l;
			if (st.StartsWith("0x", StringComparison.OrdinalIgnoreCase) || st.StartsWith("#x", StringComparison.OrdinalIgnoreCase))
			{
				if (!long.TryParse(st.Substring(2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out l))
					return false;
			}
			else if (!long.TryParse(st, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out l))
			{
				if (converter == null)
					return false;
				try
				{
					object value = null;
					TypeClass typeClass = TypeClass.None;
					converter.GetLiteralValue(st, ref value, ref typeClass);
					if (value is bool)
						value = (bool)value ? 1 : 0;
					l = Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture);
				}
				catch (Exception)
				{
					return false;
				}
			}
			if (l < lMin || l > lMax)
				return false;
			lValue = l;
			return true;
		}

		public static bool ConvertToByte(IConverterFromIEC converter, string stValue, out byte byValue)
		{
			long l;
			bool bOk = ConvertToInteger(converter, stValue, byte.MinValue, byte.MaxValue, out l);
			byValue = (byte)l;
			return bOk;
		}

		public static bool ConvertToUInt16(IConverterFromIEC converter, string stValue, out ushort usValue)
		{
			long l;
			bool bOk = ConvertToInteger(converter, stValue, ushort.MinValue, ushort.MaxValue, out l);
			usValue = (ushort)l;
			return bOk;
		}

		public static bool ConvertToUInt32(IConverterFromIEC converter, string stValue, out uint uiValue)
		{
			long l;
			bool bOk = ConvertToInteger(converter, stValue, uint.MinValue, uint.MaxValue, out l);
			uiValue = (uint)l;
			return bOk;
		}

		public static bool ConvertToInt32(IConverterFromIEC converter, string stValue, out int iValue)
		{
			long l;
			bool bOk = ConvertToInteger(converter, stValue, int.MinValue, int.MaxValue, out l);
			iValue = (int)l;
			return bOk;
		}

		/// <summary>The bytes of a hex text ("0A1B", "0A 1B"); an odd last digit is dropped.</summary>
		public static byte[] HexStringToBytes(string stHex)
		{
			string st = (stHex ?? string.Empty).Replace(" ", "").Replace("-", "");
			byte[] data = new byte[st.Length / 2];
			for (int i = 0; i < data.Length; i++)
				data[i] = byte.Parse(st.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
			return data;
		}

		/// <summary>The number of the first bytes of the data (little endian, at most 8), sign extended where signed.</summary>
		public static long ConvertArrayToLong(byte[] data, bool bSigned, int iSize)
		{
			int n = Math.Min(Math.Min(iSize, 8), data == null ? 0 : data.Length);
			ulong ul = 0;
			for (int i = 0; i < n; i++)
				ul |= (ulong)data[i] << (8 * i);
			if (bSigned && n > 0 && n < 8 && (data[n - 1] & 0x80) != 0)
				ul |= ulong.MaxValue << (8 * n);
			return (long)ul;
		}

		#endregion

		#region CANOpen

		/// <summary>
		/// Converts a string of hexadecimal characters to a byte array.
		/// </summary>
		/// <param name="s">The hexadecimal string</param>
		/// <returns>The byte array</returns>
		public static byte[] FromBinHexString(string s)
		{
			char[] chars = s.ToCharArray();
			// An odd character count rounds up, so five characters give three bytes.
			byte[] buffer = new byte[chars.Length / 2 + chars.Length % 2];
			FromBinHexString(chars, 0, chars.Length, buffer);
			return buffer;
		}

		/// <summary>
		/// Converts a string of hexadecimal characters to a byte array.
		/// </summary>
		/// <param name="chars"> The input array </param>
		/// <param name="offset"> The offset in the output array </param>
		/// <param name="charLength"> The number of charatcers to parse </param>
		/// <param name="buffer"> The output array</param>
		/// <returns> The number of bytes in the output</returns>
		public static int FromBinHexString(char[] chars, int offset, int charLength, byte[] buffer)
		{
			int bufferIndex = offset;
			// Characters are read from index 0 of chars; offset applies only to buffer. The loop
			// stops one short of an odd length, and the trailing character is handled below.
			// Characters are not validated, and anything above '9' is read as an uppercase A-F
			// letter.
			for (int charIndex = 0; charIndex < charLength - 1; charIndex+=2)
			{
				buffer[bufferIndex]= chars[charIndex] > '9' ? (byte) (chars[charIndex] - 'A' + 10) : (byte) (chars[charIndex] - '0');
				// Example: "3F" gives 3 << 4 = 0x30, then 0x30 + 15 = 0x3F.
				buffer[bufferIndex] <<= 4;
				buffer[bufferIndex] += chars[charIndex + 1] > '9' ? (byte) (chars[charIndex + 1] - 'A' + 10) : (byte) (chars[charIndex + 1] - '0');
				bufferIndex++;
			}
			if (charLength % 2 != 0)
			{
				// A lone last digit becomes the high nibble, so "ABC" gives 0xAB, 0xC0.
				buffer[bufferIndex++] = (byte) ((chars[charLength - 1] > '9' ? (byte) (chars[charLength - 1] - 'A' + 10) : (byte) (chars[charLength - 1] - '0')) << 4);
			}
			// Returns the count of bytes written, not the end index.
			return bufferIndex - offset;
		}

		/// <summary>
		/// Converts a byte array to a string of hexadecimal characters.
		/// </summary>
		/// <param name="buffer"> The byte array </param>
		/// <returns> The hexadecimal string</returns>
		public static string ToBinHexString(byte[] buffer)
		{
			StringWriter writer = new StringWriter();
			WriteBinHex(buffer, 0, buffer.Length, writer);
			return writer.ToString();
		}
        
		/// <summary>
		/// Converts a byte array to a string of hexadecimal characters.
		/// </summary>
		/// <param name="buffer"> The byte array </param>
		/// <param name="index"> The start index</param>
		/// <param name="count"> The number of bytes in the array that must be parsed</param>
		/// <param name="writer"> The output writer </param>
		public static void WriteBinHex(byte[] buffer, int index, int count, TextWriter writer)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			if(index<0)
			{
				throw new ArgumentOutOfRangeException("index", index, "index must be non negative integer.");
			}
			if(count<0)
			{
				throw new ArgumentOutOfRangeException("count", count, "count must be non negative integer.");
			}
			if(buffer.Length<index+count)
			{
				throw new ArgumentOutOfRangeException("index and count must be smaller than the length of the buffer.");
			}
			int end = index + count;
			for (int byteIndex = index; byteIndex < end; byteIndex++)
			{
				int byteValue = buffer[byteIndex];
				// High nibble first. 55 is 'A' - 10 and 48 is '0', so 0x3F writes "3F". The output
				// is uppercase with no separators, which is the form FromBinHexString reads.
				int highNibble = byteValue >> 4;
				int lowNibble = byteValue & 15;
				if (highNibble > 9)
				{
					writer.Write((char)(highNibble + 55));
				}
				else
				{
					writer.Write((char)(highNibble + 48));
				}
				if (lowNibble > 9)
				{
					writer.Write((char)(lowNibble + 55));
				}
				else
				{
					writer.Write((char)(lowNibble + 48));
				}
			}
		}
        
		#endregion CANOpen

		#region Refactoring

		/// <summary>
		/// Convert a string into a byte array
		/// </summary>
		/// <param name="stValue">CAN address as string</param>
		/// <param name="iNumber">Number of byte in array</param>
		/// <returns>Byte array with address</returns>
		public static byte[] ConvertStringToArray(string stValue, int iNumber)
		{
			// Stays null when the number of comma-separated elements differs from iNumber.
			byte[] byAddress = null;
			// Brackets are dropped, so "[1,2]" and "1,2" parse the same.
			stValue = stValue.Replace("[", "");
			stValue = stValue.Replace("]", "");
            
            string[] address = stValue.Split(',');
			if (address.Length == iNumber)
			{
				byAddress = new byte[iNumber];
                
				int index = 0;
                
				IConverterFromIEC converterFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                object value = null;
				TypeClass tc = TypeClass.Unknown;

				// A conversion failure, or a value Convert.ToByte rejects as above 255, gives null.
				try
				{
					foreach (string byteText in address)
					{
						converterFromIEC.GetInteger(byteText, ref value, ref tc);
						byAddress[index] = Convert.ToByte(value);
						index++;
					}
				}
				catch
				{
					byAddress = null;
				}
			}
			return byAddress;
		}

		/// <summary>
		/// Convert a byte array into a string
		/// </summary>
		/// <param name="byAddress">Byte array</param>
		/// <returns>Address as string</returns>
		public static string ConvertArrayToString(byte[] byAddress)
		{
			string addressstring = "[";
			// Elements are written in hex display mode. The bracketed, comma-separated result is
			// the form ConvertStringToArray accepts. An empty array gives "[]".
			IConverterToIEC converterToIEC = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hex);
			for (int i = 0; i < byAddress.Length; i++)
			{
				addressstring += converterToIEC.GetInteger(byAddress[i], TypeClass.Int);
				if (i < byAddress.Length - 1)
				{
					addressstring += ",";
				}
			}
            
			addressstring += "]";
			return addressstring;
		}

		/// <summary>
		/// Splits a comma seperated string, considering quotes
		/// </summary>
		/// <param name="stLine"></param>
		/// <returns></returns>
		public static string[] SplitLine(string stLine)
		{
			// Splits on commas outside double-quoted fields. Doubled quotes and backslash-quote
			// count as escaped inside a field. The quotes stay in the returned fields.
			string stHelpPattern =      "(?<=" + // assert position AFTER a quote block...
				"(?>" + // ...using an atomic group...
				"(?:^|,)" + // ...pre-defined token marking the beginning of a quote block
				"\"" + // ...quote
				"(?:" + // ...group of...
				"[^\"]" + // ...only those 
				"|" + // ...or...
				"\"\"" + // ...escaped 
				"|" + // ...or...
				"\\\\\"" + // ...quotes, included this escaped '\"'
				")*?" + // ...as many times as needed, since we need to encounter a trailing quote byte
				"\"" + // ...closing quote...
				")" + // ...group end
				")" + // ...and assertion of position end

				"," + // the separator itself is one of the default alternatives.

				"|" + // or
                
				"(?<!" + // prevent requiring a position BEHIND a quote block opener!
				"(?>" + // (of the same pattern as last look behind assertion)
				"(?:^|,)" + // pre-defined point of quote block beginning (must test using alternation,since anchors dont work otherwise!)
				"\"" +
				"(?:[^\"]|\"\"|\\\\\")*?" +
				"\"" +
				")" +
				")" +

				"," + // the separator
                
                
				"(?!" + // a position where next does NOT match...
				"(?:[^\"]|\"\"|\\\\\")*" + // ...any amount of characters up to...
				"\"" + // ...a (possibly escaped) quote byte...
				"(?:,|$)" + // ...followed by a separator or the end of the string
				")"; // end of the look ahead assertion
            
            
			// With Multiline, ^ and $ also match at line breaks, so a newline counts as a field
			// boundary. IgnorePatternWhitespace would drop any literal space added to the pattern.
			System.Text.RegularExpressions.RegexOptions options =
				System.Text.RegularExpressions.RegexOptions.IgnoreCase |
				System.Text.RegularExpressions.RegexOptions.Multiline |
				System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace;

			Regex rg = new Regex(stHelpPattern, options);

			return rg.Split(stLine);
		}

		#endregion Refactoring
	}
}
