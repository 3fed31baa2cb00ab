// Part of the stand-in for the platform: a panel with an information bar (a header line that can
// be clicked) above its content control.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class InfoBarControl : UserControl
    {
        private readonly Label _header = new Label();
        private Control _content;

        public InfoBarControl()
        {
            _header.Dock = DockStyle.Top;
            _header.AutoSize = false;
            _header.Height = 20;
            _header.TextAlign = ContentAlignment.MiddleLeft;
            _header.BackColor = SystemColors.Info;
            _header.ForeColor = SystemColors.InfoText;
            _header.Cursor = Cursors.Hand;
            _header.Click += (s, e) =>
            {
                if (HeaderClick != null)
                    HeaderClick(this, e);
            };
            Controls.Add(_header);
        }

        /// <summary>The header line is clicked.</summary>
        public event EventHandler HeaderClick;

        public string HeaderText
        {
            get { return _header.Text; }
            set { _header.Text = value; }
        }

        public bool HeaderVisible
        {
            get { return _header.Visible; }
            set { _header.Visible = value; }
        }

        /// <summary>The control shown below the header, filling the rest.</summary>
        public Control ContentControl
        {
            get { return _content; }
            set
            {
                if (_content != null)
                    Controls.Remove(_content);
                _content = value;
                if (_content != null)
                {
                    _content.Dock = DockStyle.Fill;
                    Controls.Add(_content);
                    _content.BringToFront();
                }
            }
        }
    }
}
