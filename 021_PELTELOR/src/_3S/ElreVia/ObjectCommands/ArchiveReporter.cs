using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ObjectCommands
{
	/// <summary>
	/// IArchiveReporter that discards every warning and cancellation message passed to it.
	/// </summary>
	internal class ArchiveReporter : IArchiveReporter
	{
		public ArchiveReporter() { }

		#region IArchiveReporter Members

		///<summary> Allows optional handling of warning messages related to the current operation. Current implementation: does nothing.</summary>
		public void Warn(string stMessage) { }

		///<summary> Allows optional handling of an error that cancels the current operation. Current implementation: does nothing.</summary>
		public void Cancel(string stMessage) { }

		#endregion
	}
}
