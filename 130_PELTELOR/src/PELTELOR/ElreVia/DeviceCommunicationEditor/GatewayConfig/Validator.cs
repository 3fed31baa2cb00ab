/*
 * Static checks for gateway settings entered as text. Each one returns true or false and sets
 * message to empty or to an error string from Res. Both CheckNumber overloads parse through
 * TryParseNumeric, and its overflow flag decides between the out-of-range and the invalid-value
 * message. Null or empty text passes CheckASCII and both CheckNumber overloads.
 */
using System;
using System.Text;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
	internal class Validator
	{
		#region methods

		public static bool CheckIp(byte[] ipBytes, out string message)
		{
			// Only the length is checked: any non-null array of exactly four bytes passes,
			// whatever the byte values are.
			bool result = ((ipBytes != null && ipBytes.Length == 4));
			message = !result ? Res.ErrorInvalidIP : string.Empty;
			return result;
		}

		public static bool CheckASCII(string text, out string message)
		{
			Encoding ascii = Encoding.ASCII;
			Encoding unicode = Encoding.Unicode;

			if (text != null)
			{
				// Encoding.ASCII turns each non-ASCII character into '?', so the round trip
				// changes the text exactly when it holds one. For example "é" comes back as "?"
				// and the check fails.
				byte[] unicodeBytes = unicode.GetBytes(text);
				byte[] asciiBytes = Encoding.Convert(unicode, ascii, unicodeBytes);

				char[] asciiChars = new char[ascii.GetCharCount(asciiBytes, 0, asciiBytes.Length)];
				ascii.GetChars(asciiBytes, 0, asciiBytes.Length, asciiChars, 0);

				string asciiString = new string(asciiChars);

				if (asciiString != text)
				{
					message = Res.ErrorInvalidCharacter;
					return false;
				}
			}

			message = string.Empty;
			return true;
		}

		public static bool CheckNumber<T>(string txt, out string message) where T : IConvertible
		{
			if (txt != null && txt.Length > 0)
			{
				T numericValue;
				bool overflow;

				if (TryParseNumeric(txt, out numericValue, out overflow))
				{
					message = string.Empty;
					return true;
				}

				if (overflow)
				{
					message = Res.ErrorValueOutOfRange;
					return false;
				}

				message = Res.ErrorInvalidValue;
				return false;
			}

			message = string.Empty;
			return true;
		}

		public static bool CheckNumber<T>(string txt, out string message, T min, T max) where T : IConvertible, IComparable<T>
		{
			if (txt != null && txt.Length > 0)
			{
				T numericValue;
				bool overflow;

				if (TryParseNumeric(txt, out numericValue, out overflow))
				{
					// Bounds are inclusive: with min 1 and max 10, "10" passes and "11" gets
					// ErrorValueNotInRange filled with 1 and 10.
					if (numericValue.CompareTo(min) >= 0 && numericValue.CompareTo(max) <= 0)
					{
						message = string.Empty;
						return true;
					}

					message = string.Format(Res.ErrorValueNotInRange, min, max);
					return false;
				}

				if (overflow)
				{
					message = Res.ErrorValueOutOfRange;
					return false;
				}

				message = Res.ErrorInvalidValue;
				return false;
			}

			message = string.Empty;
			return true;
		}

		public static bool TryParseNumeric<T>(string txt, out T numericValue, out bool overflow) where T : IConvertible
		{
			try
			{
				// Parses the text as a decimal long. A format error, or a value beyond the long
				// range, goes to the outer catch with overflow false, so only a value that fits
				// long but not T sets overflow.
				long fromHexOrBin = System.Convert.ToInt64(txt);

				IConvertible conv = fromHexOrBin;
				try
				{
					// Narrows the long to T, throwing OverflowException when the value does not
					// fit: for byte, "300" and "-1" both overflow.
					numericValue = (T)conv.ToType(typeof(T), null);
				}
				catch (OverflowException)
				{
					numericValue = default(T);
					overflow = true;
					return false;
				}

				overflow = false;
				return true;
			}
			catch
			{
				numericValue = default(T);
				overflow = false;
				return false;
			}
		}

		#endregion
	}
}
