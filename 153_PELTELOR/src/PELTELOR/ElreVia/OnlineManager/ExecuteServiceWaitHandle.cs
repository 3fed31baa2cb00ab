/*
 * Manual-reset event whose waits pump the Windows Forms message queue with Application.DoEvents
 * before blocking, so a UI thread keeps processing messages while it waits for a service result.
 */
using System.Threading;
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.OnlineManager
{
	/// <summary>
	/// WaitHandle, that is used as result of the BeginExecuteService function
	/// </summary>
	internal class ExecuteServiceWaitHandle : EventWaitHandle
	{
		internal ExecuteServiceWaitHandle(bool bInitialState)
			: base(bInitialState, EventResetMode.ManualReset)
		{
		}

		public override bool  WaitOne()
		{
			// Polls in 5 ms slices up to 6000 times, each slice pumping messages through the
			// overload below, so it returns false after at least about 30 s (6000 × 5 ms) plus
			// DoEvents time.
			for (int iCount = 0; iCount < 6000; iCount++)
			{
				if (WaitOne(5, false))
				{
					break;
				}
				if (iCount == 5999)
				{
					return false;
				}
			}
			return true;
		}

		public override bool  WaitOne(int millisecondsTimeout, bool exitContext)
		{
			Application.DoEvents();
			return base.WaitOne(millisecondsTimeout, exitContext);
		}

		public override bool  WaitOne(System.TimeSpan timeout, bool exitContext)
		{
			Application.DoEvents();
			return base.WaitOne(timeout, exitContext);
		}

	}
}
