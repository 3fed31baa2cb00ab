using System;
using System.Runtime.InteropServices;

namespace PELTELOR.ElreVia.CodeMeter
{
    /// <summary>
    /// Input of CmW.CmValidateSignature: the firm code and the application data that the
    /// signature covers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CmAuthenticateW
    {
        public UInt32 FirmCode;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] ApplicationData;
    }
}
