namespace PELTELOR.ElreVia.ProfinetIO.OnlineStatus
{
	/// <summary>The alarm types of a PROFINET IO alarm notification.</summary>
	internal enum PNAlarmType : ushort
	{
		UPLOAD_RETRIEVAL = 0x001E,
	}
}
