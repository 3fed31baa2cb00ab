/*
 * Setter-only view of a date and time record with seven int fields, from year down to
 * milliseconds.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisuGenerated {
	/// <summary>
	/// GenerateSetter lists the same seven fields as the Set_ methods below, in the same order but
	/// with different capitalization.
	/// </summary>
	[ReleasedInterface]
	[ImplementExistingInterface("SysTimeRtc.SYSTIMEDATE")]
	[RegisterIdentifiers(RegisterIdentifiersOrdinal._9400)]
	[GenerateSetter(new string[] { "wYear", "wMonth", "wDay", "wHour", "wMinute", "wSecond", "wMilliseconds" })]
	public interface ISysTimeDate {

		void Set_wyear(int wyear);
		void Set_wmonth(int wmonth);
		void Set_wday(int wday);
		void Set_whour(int whour);
		void Set_wminute(int wminute);
		void Set_wsecond(int wsecond);
		void Set_wmilliseconds(int wmilliseconds);
	}
}
