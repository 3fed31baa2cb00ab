// Part of the stand-in for the third-party IPAddressControlLib (not served): the IPv4 address entry
// control, here a text box that reads and writes the address's four bytes.
using System;
using System.Net;
using System.Windows.Forms;

namespace IPAddressControlLib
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

        public override string Text
        {
            get { return _textBox.Text; }
            set { _textBox.Text = value; }
        }

        /// <summary>The four bytes of the address; 0.0.0.0 where the text is no IPv4 address.</summary>
        public byte[] GetAddressBytes()
        {
            IPAddress address;
            if (IPAddress.TryParse(_textBox.Text.Trim(), out address) && address.GetAddressBytes().Length == 4)
                return address.GetAddressBytes();
            return new byte[4];
        }

        public void SetAddressBytes(byte[] bytes)
        {
            _textBox.Text = (bytes != null && bytes.Length == 4) ? new IPAddress(bytes).ToString() : string.Empty;
        }
    }
}
