using System;

namespace PELTELOR.ElreVia.ProfinetIO.PNStructures
{
	/// <summary>
	/// The PNIO status of a PROFINET service (IEC 61158-6-10): error code, error decode, error code 1
	/// and error code 2, most significant byte first (16#DE80B000: read error, PNIORW, invalid index).
	/// </summary>
	internal class PNIOStatus
	{
		internal byte ErrorCode;
		internal byte ErrorDecode;
		internal byte ErrorCode1;
		internal byte ErrorCode2;

		internal PNIOStatus(uint status)
		{
			ErrorCode = (byte)(status >> 24);
			ErrorDecode = (byte)(status >> 16);
			ErrorCode1 = (byte)(status >> 8);
			ErrorCode2 = (byte)status;
		}

		private static readonly string[] AccessErrors = {
			"invalid index", "write length error", "invalid slot/subslot", "type conflict", "invalid area/API",
			"state conflict", "access denied", "invalid range", "invalid parameter", "invalid type", "backup" };

		/// <summary>
		/// The status as text: its four bytes, and for a record service (error decode 16#80, PNIORW) the
		/// error class and code of error code 1, named where it is an access error (class 16#B).
		/// </summary>
		internal static string CreateErrorMessage(PNIOStatus status)
		{
			string stMessage = string.Format("ErrorCode 0x{0:X2}, ErrorDecode 0x{1:X2}, ErrorCode1 0x{2:X2}, ErrorCode2 0x{3:X2}",
				status.ErrorCode, status.ErrorDecode, status.ErrorCode1, status.ErrorCode2);
			int nClass = status.ErrorCode1 >> 4, nCode = status.ErrorCode1 & 0x0F;
			if (status.ErrorDecode == 0x80 && nClass == 0xB && nCode < AccessErrors.Length)
				stMessage += " (access: " + AccessErrors[nCode] + ")";
			return stMessage;
		}
	}
}
