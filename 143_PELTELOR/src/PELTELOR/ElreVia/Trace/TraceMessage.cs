/*
 * Defines the "Trace" message category and an error message that points at a trace object and a
 * position within it. The helper's ClearMessages and AddMessage use the shared category instance
 * to clear and add these messages in the message storage.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.Trace
{
	[TypeGuid ("{05263FAF-C096-4326-BF22-4AF1F5404F54}")]
	public class TraceMessageCategory : IMessageCategory
	{
		#region >>> Implemented IMessageCategory

		public Icon Icon
		{
			get { return null; }
		}

		public string Text
		{
			get { return "Trace"; }
		}

		#endregion

        /// <summary>
        /// The shared instance that the trace helper passes to the message storage, both to clear
        /// and to add trace messages.
        /// </summary>
        public static readonly TraceMessageCategory Singleton = new TraceMessageCategory();
	}

	/// <summary>
	/// Every instance reports Error severity, a zero offset and a zero length. Only the position
	/// locates the problem.
	/// </summary>
	public class TraceMessage : IMessage
	{
		// Traceobject
		private long _lPosition = 0;
		private string _stMessage = null;
		private int _nProjectHandle = -1;
		private Guid _objectGuid = Guid.Empty;

		#region >>>> public members

		public TraceMessage(int nProjectHandle, Guid objectGuid,
							string stMessage, long lPosition)
		{
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			_stMessage = stMessage;
			_lPosition = lPosition;
		}
		#endregion

		#region >>> IMessage members

		#region *** Properties

		public int ProjectHandle
		{
			get
			{
				return _nProjectHandle;
			}
		}
        public Guid ObjectGuid
        {
            get
            {
                return _objectGuid;
            }
        }
		/// <summary>
		/// The position is built by Helper.Pos as the variable number times 100 plus the input
		/// position. For example, Config with iVar 2 gives 300 + (int)Config.
		/// </summary>
		public long Position
		{
			get 
			{
				return _lPosition;
			}
		}

		public short PositionOffset
		{
			get 
			{
				return 0;
			}
		}
		public short Length
		{
			get 
			{
				return 0;
			}
		}
		public string Text
		{
			get 
			{
				return _stMessage;
			}
		}

		public Severity Severity
		{
			get 
			{
				return Severity.Error;
			}
		} 
		#endregion
		#endregion
	}
}
