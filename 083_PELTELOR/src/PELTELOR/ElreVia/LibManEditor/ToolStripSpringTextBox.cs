/*
 * A toolstrip text box that stretches across the free horizontal space of its owning strip and
 * splits that space evenly with any other boxes of the same kind. It can also show placeholder
 * text through the native edit control's cue banner message.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.LibManEditor
{
    internal class ToolStripSpringTextBox : ToolStripTextBox
    {
        private const uint ECM_FIRST = 0x1500;
        /// <summary>
        /// This edit-control message sets the text shown while the box is empty.
        /// </summary>
        private const uint EM_SETCUEBANNER = ECM_FIRST + 1;

        private string _cueBannerText;

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, uint wParam, [MarshalAs(UnmanagedType.LPWStr)] string lParam);

        public override Size GetPreferredSize(Size constrainingSize)
        {
            // An overflowed or vertical box has no row width to share, so it keeps its default
            // size.
            if (IsOnOverflow || Owner.Orientation == Orientation.Vertical)
                return DefaultSize;

            int width = Owner.DisplayRectangle.Width;
            if (Owner.OverflowButton.Visible)
                width -= Owner.OverflowButton.Width + Owner.OverflowButton.Margin.Horizontal;

            int springCount = 0;
            foreach (ToolStripItem item in Owner.Items)
            {
                if (item.IsOnOverflow)
                    continue;

                // A spring box gives up only its margin, while every other visible item gives up
                // its width plus its margin.
                if (item is ToolStripSpringTextBox)
                {
                    springCount++;
                    width -= item.Margin.Horizontal;
                }
                else
                {
                    width -= item.Width + item.Margin.Horizontal;
                }
            }

            // For example, 400 px left over with two spring boxes gives each box 200 px, and a
            // single box keeps all 400 px.
            if (springCount > 1)
                width /= springCount;

            // The box never shrinks below its default width when the strip is crowded or the
            // remaining width is negative.
            if (width < DefaultSize.Width)
                width = DefaultSize.Width;

            // Height comes from the base size, and only the width is replaced.
            Size size = base.GetPreferredSize(constrainingSize);
            size.Width = width;
            return size;
        }

        public string CueBannerText
        {
            get { return _cueBannerText; }
            set
            {
                // The message is sent only when the text changes. Reading TextBox.Handle creates
                // the native handle if it does not exist yet.
                if (value != _cueBannerText)
                {
                    _cueBannerText = value;
                    // A wParam of zero hides the cue text while the box has focus.
                    SendMessage(TextBox.Handle, EM_SETCUEBANNER, 0u, _cueBannerText);
                }
            }
        }
    }
}
