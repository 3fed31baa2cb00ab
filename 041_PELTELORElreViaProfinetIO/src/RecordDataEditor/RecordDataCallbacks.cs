using PELTELOR.ElreVia.ProfinetIO.OnlineServices;

namespace PELTELOR.ElreVia.ProfinetIO.RecordDataEditor
{
	/// <summary>Gets a finished record read, its error code set.</summary>
	internal delegate void RecordDataReadCallback(RecordDataReadCommand cmd);

	/// <summary>Gets a finished record write, its error code set.</summary>
	internal delegate void RecordDataWriteCallback(RecordDataWriteCommand cmd);
}
