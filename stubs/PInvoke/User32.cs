// Part of the stand-in for the platform: the user32 calls that the parts make, done with Windows Forms
// where this machine has no user32.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.PInvoke
{
    public static class WindowsMessages
    {
        public const uint WM_NCHITTEST = 0x0084;
    }

    public enum WindowsConstants
    {
        HTNOWHERE = 0,
        HTCLIENT = 1,
        HTVSCROLL = 7
    }

    public static class User32
    {
        /// <summary>The handle of the focused control of this program (the innermost active control of the
        /// active form), or zero.</summary>
        public static IntPtr GetFocus()
        {
            Control control = Form.ActiveForm;
            while (control is ContainerControl && ((ContainerControl)control).ActiveControl != null)
                control = ((ContainerControl)control).ActiveControl;
            return control != null && control.Focused ? control.Handle : IntPtr.Zero;
        }

        /// <summary>The edit messages (Msgs) to a text box or combo box, done by Windows Forms; other
        /// messages and controls: 0.</summary>
        public static int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam)
        {
            Control control = Control.FromChildHandle(hWnd);
            TextBoxBase textBox = control as TextBoxBase;
            ComboBox comboBox = control as ComboBox;
            switch ((Msgs)msg)
            {
                case Msgs.WM_CUT:
                    if (textBox != null) textBox.Cut();
                    else if (comboBox != null && comboBox.SelectionLength > 0) { Clipboard.SetText(comboBox.SelectedText); comboBox.SelectedText = string.Empty; }
                    break;
                case Msgs.WM_COPY:
                    if (textBox != null) textBox.Copy();
                    else if (comboBox != null && comboBox.SelectionLength > 0) Clipboard.SetText(comboBox.SelectedText);
                    break;
                case Msgs.WM_PASTE:
                    if (textBox != null) textBox.Paste();
                    else if (comboBox != null && Clipboard.ContainsText()) comboBox.SelectedText = Clipboard.GetText();
                    break;
                case Msgs.WM_CLEAR:
                    if (textBox != null) textBox.SelectedText = string.Empty;
                    else if (comboBox != null) comboBox.SelectedText = string.Empty;
                    break;
                case Msgs.WM_UNDO:
                    if (textBox != null) textBox.Undo();
                    break;
            }
            return 0;
        }

        public const uint WM_NCHITTEST = WindowsMessages.WM_NCHITTEST;

        public const int HTVSCROLL = (int)WindowsConstants.HTVSCROLL;

        /// <summary>Frees an icon handle of the shell (none is made here: SHGetFileInfo finds no icon).</summary>
        public static bool DestroyIcon(System.IntPtr hIcon)
        {
            return hIcon == System.IntPtr.Zero;
        }

        /// <summary>Waits for the next window message: here a short sleep, after which the caller pumps the messages.</summary>
        public static bool WaitMessage()
        {
            System.Threading.Thread.Sleep(1);
            return true;
        }

        /// <summary>Rings the bell of the program's X display (Mono has no sound device to play the system sound on:
        /// its player never ends); false where there is no display.</summary>
        public static bool MessageBeep(uint uType)
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            if (display == IntPtr.Zero)
                return false;
            XBell(display, 0);
            XCloseDisplay(display);
            return true;
        }

        [System.Runtime.InteropServices.DllImport("libX11")]
        private static extern IntPtr XOpenDisplay(IntPtr displayName);

        [System.Runtime.InteropServices.DllImport("libX11")]
        private static extern int XBell(IntPtr display, int nPercent);

        [System.Runtime.InteropServices.DllImport("libX11")]
        private static extern int XCloseDisplay(IntPtr display);

        /// <summary>
        /// WM_NCHITTEST: whether the screen point (x in the low word, y in the high word of lParam)
        /// is on the window's vertical scroll bar, in its client area, or outside. Other messages: 0.
        /// </summary>
        public static int SendMessage(IntPtr hWnd, uint msg, int wParam, uint lParam)
        {
            Control control = Control.FromHandle(hWnd);
            if (msg != WindowsMessages.WM_NCHITTEST || control == null)
                return (int)WindowsConstants.HTNOWHERE;
            Point point = control.PointToClient(new Point((short)(lParam & 0xFFFF), (short)(lParam >> 16)));
            ScrollableControl scrollable = control as ScrollableControl;
            bool bVScroll = scrollable != null && scrollable.VerticalScroll.Visible;
            if (bVScroll && point.X >= control.ClientSize.Width && point.X < control.Width && point.Y >= 0 && point.Y < control.Height)
                return (int)WindowsConstants.HTVSCROLL;
            if (control.ClientRectangle.Contains(point))
                return (int)WindowsConstants.HTCLIENT;
            return (int)WindowsConstants.HTNOWHERE;
        }
    }
}
