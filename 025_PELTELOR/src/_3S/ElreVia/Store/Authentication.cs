/*
 * Shows the Windows credential dialog through P/Invoke into credui.dll and hands back the user
 * name and password that were typed. PromptForPassword fills a CREDUI_INFO, picks the prompt flags
 * from its two switches and calls CredUIPromptForCredentials with 100-character buffers. If the
 * user ticked the save box, it then confirms the credentials. It returns true only when the native
 * call reports NO_ERROR.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace PELTELOR.ElreVia.Store
{
    static class Authentication
    {
        /// <summary>
        /// The native API reads this struct by position, so the field order and types must stay as
        /// they are; cbSize must hold the marshalled size before each call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct CREDUI_INFO
        {
            public Int32 cbSize;
            public IntPtr hwndParent;
            public String pszMessageText;
            public String pszCaptionText;
            public IntPtr hbmBanner;
        }

        /// <summary>
        /// Bit values are passed straight to the native prompt and combined with |;
        /// PromptForPassword uses only EXPECT_CONFIRMATION, GENERIC_CREDENTIALS, ALWAYS_SHOW_UI,
        /// PERSIST and SHOW_SAVE_CHECK_BOX.
        /// </summary>
        [Flags]
        private enum CREDUI_FLAGS : int
        {
            INCORRECT_PASSWORD = 0x1,
            DO_NOT_PERSIST = 0x2,
            REQUEST_ADMINISTRATOR = 0x4,
            EXCLUDE_CERTIFICATES = 0x8,
            REQUIRE_CERTIFICATE = 0x10,
            SHOW_SAVE_CHECK_BOX = 0x40,
            ALWAYS_SHOW_UI = 0x80,
            REQUIRE_SMARTCARD = 0x100,
            PASSWORD_ONLY_OK = 0x200,
            VALIDATE_USERNAME = 0x400,
            COMPLETE_USERNAME = 0x800,
            PERSIST = 0x1000,
            SERVER_CREDENTIAL = 0x4000,
            EXPECT_CONFIRMATION = 0x20000,
            GENERIC_CREDENTIALS = 0x40000,
            USERNAME_TARGET_CREDENTIALS = 0x80000,
            KEEP_USERNAME = 0x100000,
        }

        public enum CredUIReturnCodes
        {
            NO_ERROR = 0,
            ERROR_CANCELLED = 1223,
            ERROR_NO_SUCH_LOGON_SESSION = 1312,
            ERROR_NOT_FOUND = 1168,
            ERROR_INVALID_ACCOUNT_NAME = 1315,
            ERROR_INSUFFICIENT_BUFFER = 122,
            ERROR_INVALID_PARAMETER = 87,
            ERROR_INVALID_FLAGS = 1004,
        }

        /// <summary>
        /// Fills the userName and Password builders up to the given lengths, and writes the state
        /// of the save check box into pfSave.
        /// </summary>
        [DllImport("credui.dll", CharSet = CharSet.Auto)]
        private static extern CredUIReturnCodes CredUIPromptForCredentials(ref CREDUI_INFO creditUR, string targetName, IntPtr reserved1, int iError, System.Text.StringBuilder userName, int maxUserName, StringBuilder Password, int maxPassword, [MarshalAs(UnmanagedType.Bool)] ref bool pfSave, CREDUI_FLAGS flags);

        /// <summary>
        /// Because the prompt is raised with EXPECT_CONFIRMATION, a credential the user asked to
        /// save is stored only after it is confirmed here.
        /// </summary>
        [DllImport("credui.dll", CharSet = CharSet.Auto)]
        private static extern CredUIReturnCodes CredUIConfirmCredentials(String targetName, [MarshalAs(UnmanagedType.Bool)]Boolean confirm);

        internal static bool PromptForPassword(IntPtr hwndParent, string targetName, string captionText, string messageText, bool showAlways, bool saveAlways, out string user, out string password)
        {
            // A capacity of 100 matches the maxUserName and maxPassword values of 100 passed
            // below, so change both together.
            StringBuilder pswd = new StringBuilder(100);
            StringBuilder u = new StringBuilder(100);

            CREDUI_INFO info = new CREDUI_INFO();
            info.cbSize = Marshal.SizeOf(info);
            info.hwndParent = hwndParent;

            info.pszCaptionText = captionText;
            info.pszMessageText = messageText;

            bool save = false;

            // Example: with showAlways and saveAlways both false, flags = 0x20000 | 0x40000 | 0x40
            // = 0x60040, so the dialog shows a save check box and waits for confirmation.
            CREDUI_FLAGS flags = CREDUI_FLAGS.EXPECT_CONFIRMATION | CREDUI_FLAGS.GENERIC_CREDENTIALS;
            if (showAlways)
			{
                flags |= CREDUI_FLAGS.ALWAYS_SHOW_UI;
			}
            if(saveAlways)
            {
                flags |= CREDUI_FLAGS.PERSIST;
            }
            else
            {
                flags |= CREDUI_FLAGS.SHOW_SAVE_CHECK_BOX;
            }

            CredUIReturnCodes result = CredUIPromptForCredentials(ref info, targetName, IntPtr.Zero, 0, u, 100, pswd, 100, ref save, flags);

            // The out values are set even after a cancel or an error, so callers must check the
            // return value before using them.
            user = u.ToString();
            password = pswd.ToString();

            if (save)
			{
				CredUIConfirmCredentials(targetName, true);
			}

            return result == CredUIReturnCodes.NO_ERROR;
        }
    }
}
