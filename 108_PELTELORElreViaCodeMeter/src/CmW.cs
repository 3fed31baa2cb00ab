#region Using Directives

using System;
using System.Windows.Forms;
using System.Security.Cryptography;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Forms;
using System.Runtime.InteropServices;
using System.Reflection.Emit;
using PELTELOR.ElreVia.CodeMeter.Properties;

#endregion

namespace PELTELOR.ElreVia.CodeMeter
{
    #region CmW

    /// <summary>
    /// Native entry points of WibuCm32.dll, called with the Cdecl convention. CmCalculateDigest
    /// writes into the caller's abDigest array, so that array must already be allocated at the full
    /// digest length (16 or 20 bytes). CmValidateSignature receives cmAuth by value as input only.
    /// CmGetLastErrorCode reports the most recent API error, so read it directly after the call
    /// that failed.
    /// </summary>
    internal static class CmW
    {
        /// <summary>
        /// Calculates an MD5 or SHA-1 digest. The type of digest calculated and the corresponding output
        /// buffer length can be chosen with one of the macros WIB_MD5 or WIB_SHA1. Note: Output is always
        /// binary and has a fixed length, but significance of higher bytes is undetermined since output length depends on the hash method.
        /// </summary>
        /// <param name="abInput">Byte-array whose digest is calculated.</param>
        /// <param name="cbInput">Length of input byte-array.</param>
        /// <param name="abDigest">A 16/20 byte array which holds the calculated digest afterwards. Note: Output buffer is always 16/20 bytes, but significance of higher bytes is undetermined.</param>
        /// <param name="cbDigest">Length of digest WIB_MD5 or WIB_SHA1.</param>
        /// <returns>Success: 0 or -1 (emulated) Else: Error code</returns>
        [DllImport("WibuCm32.dll", EntryPoint = "CmCalculateDigest", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CmCalculateDigest(
            [In] byte[] abInput,
            UInt32 cbInput,
            [Out] byte[] abDigest,
            UInt32 cbDigest
            );

        /// <summary>
        /// Verifies the RSA digital signature of a message.
        /// </summary>
        /// <param name="cmAuth">Struct containing the application data and firm code.</param>
        /// <param name="abSignature">RSA signature of ApplicationData and FirmCode.</param>
        /// <param name="cbSignature">Length of abSignature.</param>
        /// <param name="abPubKey">Public key needed to verify the signature, 72 bytes = binary blob according to the Microsoft RSA 512 bit key format or 104 bytes according to Microsoft RSA 768 bit key format..</param>
        /// <param name="cbPubKey">Length of public public key.</param>
        /// <returns>Success: 0 Failure: -1</returns>
        [DllImport("WibuCm32.dll", EntryPoint = "CmValidateSignature", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CmValidateSignature(
            [In] CmAuthenticateW cmAuth,
            [In] byte[] abSignature,
            UInt32 cbSignature,
            [In] byte[] abPubKey,
            UInt32 cbPubKey
            );

        /// <summary>
        /// Use CmGetLastErrorCode to retrieve the last CodeMeter-API error.
        /// </summary>
        /// <returns>Last API error.</returns>
        [DllImport("WibuCm32.dll", EntryPoint = "CmGetLastErrorCode", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 CmGetLastErrorCode();
    }

    #endregion // CmW
}
