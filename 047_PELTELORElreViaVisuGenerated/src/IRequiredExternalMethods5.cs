using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.ConvertedIECCode;

namespace PELTELOR.ElreVia.VisuGenerated {
	/// <summary>
	/// Derives from IRequiredExternalMethods3, not 4, so it redeclares
	/// SysTimeRtcConvertHighResToDate; a class implementing both 4 and 5 satisfies both with one
	/// method.
	/// </summary>
	[ReleasedInterface]
	[RegisterIdentifiers(RegisterIdentifiersOrdinal._17200)]
	public interface IRequiredExternalMethods5 : IRequiredExternalMethods3 {
		/// <summary>
		/// Converts a high resolution timestamp to a SYSTIMEDATE (see also SysTimeRtc.TD).
		/// </summary>
		long SysTimeRtcConvertHighResToDate(LongWrapper pTimestamp, ISysTimeDate pDate);

		/// <summary>
		/// Converts a high resolution timestamp (UTC) to a SYSTIMEDATE (see also SysTimeRtc.TD) local time.
		/// </summary>
		long VisuFctConvertHighResToDate(long liTimestamp, ISysTimeDate pDate);

		/// <summary>
		/// Converts a SYSTIMEDATE in local time) to a high resolution timestamp (see also SysTimeRtc.TD).
		/// </summary>
		long VisuFctConvertDateToHighRes(ISysTimeDate3 pDate);
	}
}
