/*
 * Adds int getters for seven date and time fields, from year down to milliseconds, on top of
 * ISysTimeDate2.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECCodeConverter;

namespace PELTELOR.ElreVia.VisuGenerated {
	/// <summary>
	/// GenerateGetter and GenerateSetter name the same seven fields, in the order the Get_ methods
	/// below follow.
	/// </summary>
	[ReleasedInterface]
	[ImplementExistingInterface("SysTimeRtc.RTS_SYSTIMEDATE")]
	[RegisterIdentifiers(RegisterIdentifiersOrdinal._17300)]
	[GenerateGetter(new string[] { "wYear", "wMonth", "wDay", "wHour", "wMinute", "wSecond", "wMilliseconds" })]
	[GenerateSetter(new string[] { "wYear", "wMonth", "wDay", "wHour", "wMinute", "wSecond", "wMilliseconds" })]
	public interface ISysTimeDate3 : ISysTimeDate2 {

		int Get_wyear();
		int Get_wmonth();
		int Get_wday();
		int Get_whour();
		int Get_wminute();
		int Get_wsecond();
		int Get_wmilliseconds();
	}
}
