namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.IECCodeConverter;

	/// <summary>
	/// A date and time of the runtime system (SysTimeRtc).
	/// </summary>
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface ISysTimeDate2 : ISysTimeDate
	{
	}
}
