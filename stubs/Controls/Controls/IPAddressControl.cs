// Part of the stand-in for the platform: the IP address entry control (four numbers), here a text box
// that reads and writes the address's bytes.
using System;
using System.Net;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class IPAddressControl : UserControl
    {
        private readonly TextBox _textBox = new TextBox();

        public event EventHandler<FieldChangedEventArgs> FieldChangedEvent;

        public IPAddressControl()
        {
            _textBox.Dock = DockStyle.Fill;
            _textBox.TextChanged += delegate
            {
                if (FieldChangedEvent != null)
                    FieldChangedEvent(this, new FieldChangedEventArgs(0, _textBox.Text));
            };
            Controls.Add(_textBox);
            Height = _textBox.PreferredHeight;
        }

        public bool ReadOnly
        {
            get { return _textBox.ReadOnly; }
            set { _textBox.ReadOnly = value; }
        }

        /// <summary>The four bytes of the address; empty where the text is no IPv4 address.</summary>
        public byte[] AddressBytes
        {
            get
            {
                IPAddress address;
                if (IPAddress.TryParse(_textBox.Text.Trim(), out address) && address.GetAddressBytes().Length == 4)
                    return address.GetAddressBytes();
                return new byte[0];
            }
            set { _textBox.Text = (value != null && value.Length == 4) ? new IPAddress(value).ToString() : string.Empty; }
        }

        public byte[] GetAddressBytes()
        {
            return AddressBytes;
        }

        public void SetAddressBytes(byte[] abyAddress)
        {
            AddressBytes = abyAddress;
        }
    }
}
