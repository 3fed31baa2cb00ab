// Part of the stand-in for the platform: Simple MAPI (mail) of Windows. mapi32.dll doesn't exist here,
// so a call fails with DllNotFoundException and the callers take their fallback.
using System;
using System.Runtime.InteropServices;

namespace PELTELOR.ElreVia.PInvoke
{
    public static class Mapi32
    {
        public const uint SUCCESS_SUCCESS = 0;
        public const uint MAPI_USER_ABORT = 1;
        public const uint MAPI_ORIG = 0;
        public const uint MAPI_LOGON_UI = 0x00000001;
        public const uint MAPI_DIALOG = 0x00000008;

        [DllImport("mapi32.dll")]
        public static extern uint MAPIInitialize(IntPtr lpMapiInit);

        [DllImport("mapi32.dll")]
        public static extern void MAPIUninitialize();

        [DllImport("mapi32.dll")]
        public static extern uint MAPISendMail(uint lhSession, uint ulUIParam, IntPtr lpMessage, uint flFlags, uint ulReserved);
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MAPIINIT_0
    {
        public uint ulVersion;
        public uint ulFlags;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct MapiRecipDesc
    {
        public uint ulReserved;
        public uint ulRecipClass;
        public string lpszName;
        public string lpszAddress;
        public uint ulEIDSize;
        public IntPtr lpEntryID;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct MapiFileDesc
    {
        public uint ulReserved;
        public uint flFlags;
        public uint nPosition;
        public string lpszPathName;
        public string lpszFileName;
        public IntPtr lpFileType;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct MapiMessage
    {
        public uint ulReserved;
        public string lpszSubject;
        public string lpszNoteText;
        public string lpszMessageType;
        public string lpszDateReceived;
        public string lpszConversationID;
        public uint flFlags;
        public IntPtr lpOriginator;
        public uint nRecipCount;
        public IntPtr lpRecips;
        public uint nFileCount;
        public IntPtr lpFiles;
    }
}
