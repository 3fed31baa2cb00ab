using System.Windows.Forms;

namespace PELTELOR.ElreVia.ProfinetIO.Scan
{
    /// <summary>
    /// Functionality of the SysIPAddress32-Control from windows API
    /// </summary>
    public class IpTextBox : TextBox
    {
        //WPARAM = command
        private const int WM_NOTIFY = 0x004e;
        //LPARAM = pointer to NMHDR
        //NMHDR: first member is HWND, second UINT_PTR, third UINT
        //LRESULT = command processed?
        private const int WM_KEYDOWN = 0x100;		//WPARAM: virtual key code, LPARAM: key data
        private const int KF_EXTENDED = 0x01000000;

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // Hosts the Windows IP address common control instead of a plain edit control.
                cp.ClassName = "SysIPAddress32";
                cp.Style = 0x50010080;//WS_VISIBLE | WS_CHILD | WS_TABSTOP | ES_AUTOHSCROLL;
                cp.ExStyle = 0x204;//WS_EX_CLIENTEDGE | WS_EX_NOPARENTNOTIFY;
                return cp;
            }
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Left and Right count as input keys, so the control gets them for moving within the
            // address. Otherwise they would go to focus navigation.
            if (keyData == Keys.Left || keyData == Keys.Right)
                return true;
            bool ret = base.IsInputKey(keyData);
            return ret;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }
        protected override bool ProcessDialogKey(Keys keyData)
        {
            bool v = base.ProcessDialogKey(keyData);
            return v;
        }
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Enter on key down raises KeyDown here and is reported as handled. It therefore never
            // reaches further command or dialog key processing, such as a form's accept button.
            if (msg.Msg == WM_KEYDOWN && keyData == Keys.Return)
            {
                base.OnKeyDown(new KeyEventArgs(Keys.Return));
                return true;
            }
            bool v = base.ProcessCmdKey(ref msg, keyData);
            return v;
        }
    }
}
