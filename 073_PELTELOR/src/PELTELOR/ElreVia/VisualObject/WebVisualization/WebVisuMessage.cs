/*
 * Holds one web-visualization message as an IMessage whose text, severity, object Guid, project
 * handle and source position are fixed at construction. It offers only getters, so the values
 * never change afterwards.
 */
using System;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.VisualObject.WebVisualization
{
	internal sealed class WebVisuMessage : IMessage
	{
		private string _stMsg;
		private Severity _sev;
		private Guid _gdVisualObject = Guid.Empty;
		private long _lSourcePosition;
		private int _iProjectHandle;

		internal WebVisuMessage(string stMsg, Severity sev, Guid gdVisualObject, int iProjectHandle, long lSourcePosition)
		{
			this._stMsg = stMsg;
			this._sev = sev;
			this._gdVisualObject = gdVisualObject;
			this._iProjectHandle = iProjectHandle;
			this._lSourcePosition = lSourcePosition;
		}

		public int ProjectHandle
		{
			get
			{
				return this._iProjectHandle;
			}
		}

		public Guid ObjectGuid
		{
			get
			{
				return this._gdVisualObject;
			}
		}

		public long Position
		{
			get
			{
				return this._lSourcePosition;
			}
		}

		/// <summary>
		/// Always 0, like Length, so the message marks only a position and no text span.
		/// </summary>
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
				return this._stMsg;
			}
		}

		public Severity Severity
		{
			get
			{
				return this._sev;
			}
		}
	}
}
