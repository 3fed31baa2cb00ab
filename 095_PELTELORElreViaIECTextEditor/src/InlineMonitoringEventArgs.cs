using System;

namespace PELTELOR.ElreVia.IECTextEditor
{
	public delegate void InlineMonitoringEventHandler(object sender, InlineMonitoringEventArgs e);

	/// <summary>
	/// A monitored value of the line changed; with NeedWatchBoxSizeChange the boxes may have
	/// another width (prepared, written or forced values), so all lines are laid out again.
	/// </summary>
	public class InlineMonitoringEventArgs : EventArgs
	{
		public InlineMonitoringEventArgs(int nInvalidLine, bool bNeedWatchBoxSizeChange)
		{
			InvalidLine = nInvalidLine;
			NeedWatchBoxSizeChange = bNeedWatchBoxSizeChange;
		}

		public int InvalidLine { get; private set; }

		public bool NeedWatchBoxSizeChange { get; private set; }
	}
}
