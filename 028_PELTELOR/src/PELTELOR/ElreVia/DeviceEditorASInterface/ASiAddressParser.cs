using System.Globalization;

namespace PELTELOR.ElreVia.DeviceEditorASInterface
{
	/// <summary>
	/// The text of an AS-i slave address: 1 to 31 for a standard (or A) slave; a B slave of the extended
	/// addressing has the bit 16#20 set and is written with a "B" (16#25 is "5B").
	/// </summary>
	internal static class ASiAddressParser
	{
		internal const byte B_SLAVE = 0x20;

		internal static string Format(byte address)
		{
			if ((address & B_SLAVE) != 0)
			{
				return (address & 0x1F).ToString(CultureInfo.InvariantCulture) + "B";
			}
			return address.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>The address of a text as Format writes it ("A" is allowed too); false where it is none (1 to 31).</summary>
		internal static bool TryParse(string stText, out byte address)
		{
			address = 0;
			string st = (stText ?? string.Empty).Trim().ToUpperInvariant();
			byte slaveBit = 0;
			if (st.EndsWith("B"))
			{
				slaveBit = B_SLAVE;
				st = st.Substring(0, st.Length - 1);
			}
			else if (st.EndsWith("A"))
			{
				st = st.Substring(0, st.Length - 1);
			}
			byte number;
			if (!byte.TryParse(st, NumberStyles.None, CultureInfo.InvariantCulture, out number) || number < 1 || number > 31)
			{
				return false;
			}
			address = (byte)(number | slaveBit);
			return true;
		}
	}
}
