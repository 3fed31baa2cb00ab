/*
 * Acts as an IAsyncResult that already counts as finished and synchronously completed, and carries
 * only the caller's state object.
 */
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.ResourceEditor
{
	internal class ConnectFailedAsyncRes : IAsyncResult
	{
		private object _state;

		internal ConnectFailedAsyncRes(object state)
		{
			_state = state;
		}

		public object AsyncState
		{
			get { return _state; }
		}

		public bool CompletedSynchronously
		{
			get { return true; }
		}

		public System.Threading.WaitHandle AsyncWaitHandle
		{
			// Each read creates a new event that is already signaled, so a wait on it returns at
			// once.
			get { return new System.Threading.ManualResetEvent(true); }
		}

		public bool IsCompleted
		{
			get { return true; }
		}
	}
}
