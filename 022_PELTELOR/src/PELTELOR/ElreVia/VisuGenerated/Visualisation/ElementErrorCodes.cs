using System;

using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.VisuGenerated.Visualisation
{
	/// <summary/>
	public static class ElementErrorCodes
	{
		/// <summary/>
		public const uint NoError = 0;

		// Error tag for Monitoring errors
		private const uint MonitoringErrorCodesTag = 0x01000000;

		// Error tag for capsuled Exception message
		private const uint ErrorMsgErrorCodesTag = 0x02000000;
		
		// Error tag for Special errors
		private const uint SpecialErrorCodesTag = 0x40000000;

		// Flag to indicate the an error should not be displayed in the visu
		private const uint NonDisplayedErrorsFlag = 0x80000000;

		// consts of Special error codes
		private const uint ActivatingOnlineExpressionsFailed = 0x00000000;

		/// <summary/>
		public const uint ResumeExpressionsFailed = 0x40000000;

		/// <summary/>
		public static uint GetMonitoringErrorCode(VarRefState state)
		{
			// Bit 24 tags a monitoring error and the low 16 bits hold the state, e.g. state 5
			// gives 0x01000005.
			uint result = MonitoringErrorCodesTag | (ushort)state;
			if (state == VarRefState.NotMonitoredYet || state == VarRefState.NotLoggedIn)
				result |= NonDisplayedErrorsFlag;
			return result;
		}
		/// <summary/>
		public static uint GetErrorMsgErrorCode(ushort usExceptionCode)
		{
			return ErrorMsgErrorCodesTag | usExceptionCode;
		}
		/// <summary/>
		public static bool IsErrorMsgError(long dwError, out ushort specificError)
		{
			bool result = 0 != (dwError & ErrorMsgErrorCodesTag);
			// The low 16 bits are extracted whether or not the tag is set; bit 31 affects neither
			// test.
			specificError = (ushort)(dwError & 0xFFFF);
			return result;
		}

		/// <summary/>
		public static bool IsOnlineError(long dwError, out ushort specificError)
		{
			bool result = 0 != (dwError & MonitoringErrorCodesTag);
			specificError = (ushort)(dwError & 0xFFFF);
			return result;
		}
	}
}
