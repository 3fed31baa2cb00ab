// Part of the stand-in for the third-party MACAddressControlLib (a FlexFieldControlLib control, not served):
// the MAC address entry control, here a text box of hexadecimal fields separated by '-'.
using System;
using System.Globalization;
using System.Windows.Forms;
using FlexFieldControlLib;

namespace MACAddressControlLib
{
    public class MACAddressControl : UserControl
    {
        private readonly TextBox _textBox = new TextBox();
        private int _nFieldCount = 6;

        public event EventHandler<FieldChangedEventArgs> FieldChangedEvent;

        public MACAddressControl()
        {
            _textBox.Dock = DockStyle.Fill;
            // Each edit reports field 0 with the whole text, unlike the library control, which
            // reports the index and text of the field that changed.
            _textBox.TextChanged += delegate
            {
                if (FieldChangedEvent != null)
                    FieldChangedEvent(this, new FieldChangedEventArgs(0, _textBox.Text));
            };
            Controls.Add(_textBox);
            Height = _textBox.PreferredHeight;
        }

        public bool AllowInternalTab { get; set; }

        public bool AutoHeight { get; set; }

        public new BorderStyle BorderStyle
        {
            get { return _textBox.BorderStyle; }
            set { _textBox.BorderStyle = value; }
        }

        public int FieldCount
        {
            get { return _nFieldCount; }
            set { _nFieldCount = value; }
        }

        public bool ReadOnly
        {
            get { return _textBox.ReadOnly; }
            set { _textBox.ReadOnly = value; }
        }

        /// <summary>The bytes of the fields; a field that is no hexadecimal byte reads 0.</summary>
        public byte[] GetAddressBytes()
        {
            string[] fields = _textBox.Text.Split('-');
            byte[] bytes = new byte[_nFieldCount];
            for (int i = 0; i < _nFieldCount && i < fields.Length; i++)
                byte.TryParse(fields[i].Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i]);
            return bytes;
        }

        public void SetValue(int nField, int nValue)
        {
            byte[] bytes = GetAddressBytes();
            if (nField < 0 || nField >= bytes.Length)
                return;
            bytes[nField] = (byte)nValue;
            string[] fields = new string[bytes.Length];
            for (int i = 0; i < bytes.Length; i++)
                fields[i] = bytes[i].ToString("X2");
            _textBox.Text = string.Join("-", fields);
        }
    }
}
