using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.ConvertedIECCode;

namespace PELTELOR.ElreVia.VisuGenerated {
	/// <summary>
	/// ISysTimeDate has only setters, so the converted date can only be written into pDate.
	/// </summary>
	[ReleasedInterface]
	[RegisterIdentifiers(RegisterIdentifiersOrdinal._9500)]
	public interface IRequiredExternalMethods4 : IRequiredExternalMethods3 {

		/// <summary>
		/// Converts a high resolution timestamp to a SYSTIMEDATE (see also SysTimeRtc.TD).
		/// </summary>
		long SysTimeRtcConvertHighResToDate(LongWrapper pTimestamp, ISysTimeDate pDate);
	}
}
