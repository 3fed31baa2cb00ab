using System;
using System.Globalization;
using System.Text;

namespace PELTELOR.ElreVia.Ethercat
{
    /// <summary>
    /// A MAC address of six bytes, kept as two dwords as the master's parameters store it: the first
    /// dword holds bytes 0 to 3 (byte 0 lowest), the second bytes 4 and 5. Text is taken with or without
    /// dashes or colons ("00-01-05-0A-0B-0C", "0001050A0B0C"); text that is no address leaves it
    /// invalid.
    /// </summary>
    public class MacAddress
    {
        private readonly byte[] _abyAddress = new byte[6];
        private bool _bValid = true;

        public MacAddress()
        {
        }

        public MacAddress(string stAddress)
        {
            string stHex = (stAddress ?? string.Empty).Replace("-", "").Replace(":", "").Replace(" ", "");
            _bValid = stHex.Length == 12;
            for (int i = 0; i < 6 && _bValid; i++)
                _bValid = byte.TryParse(stHex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _abyAddress[i]);
            if (!_bValid)
                Array.Clear(_abyAddress, 0, 6);
        }

        public bool IsValid
        {
            get { return _bValid; }
        }

        public uint FirstDWord
        {
            get { return (uint)(_abyAddress[0] | (_abyAddress[1] << 8) | (_abyAddress[2] << 16) | (_abyAddress[3] << 24)); }
            set
            {
                for (int i = 0; i < 4; i++)
                    _abyAddress[i] = (byte)(value >> (8 * i));
                _bValid = true;
            }
        }

        public uint SecondDWord
        {
            get { return (uint)(_abyAddress[4] | (_abyAddress[5] << 8)); }
            set
            {
                _abyAddress[4] = (byte)value;
                _abyAddress[5] = (byte)(value >> 8);
                _bValid = true;
            }
        }

        /// <summary>A copy of the six bytes.</summary>
        public byte[] GetMacAddressArray
        {
            get { return (byte[])_abyAddress.Clone(); }
        }

        /// <summary>Takes the first six bytes of the array (missing ones are 0).</summary>
        public void SetMacAddress(byte[] abyAddress)
        {
            Array.Clear(_abyAddress, 0, 6);
            if (abyAddress != null)
                Array.Copy(abyAddress, _abyAddress, Math.Min(6, abyAddress.Length));
            _bValid = true;
        }

        /// <summary>The address as twelve hex digits, "0001050A0B0C".</summary>
        public string GetMacAddress()
        {
            return Format(string.Empty);
        }

        /// <summary>The address as "00-01-05-0A-0B-0C".</summary>
        public string GetDashedMacAddress()
        {
            return Format("-");
        }

        private string Format(string stSeparator)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 6; i++)
            {
                if (i > 0)
                    sb.Append(stSeparator);
                sb.Append(_abyAddress[i].ToString("X2", CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }
    }
}
