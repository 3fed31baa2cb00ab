using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Events
{
	/// <summary>The outcome of one read of the device's event log (EventHistoryReader.BeginReadAsync).</summary>
	public enum EventHistoryReadResult
	{
		Success,
		NotAbleToConnect,
	}

	public delegate void EventHistoryReadCallback(EventHistoryReadResult result, List<ILoggerEntries> data);
}
