/*
 * Holds a fixed source position within one object of a project, as a combined position value plus
 * a length. Line and offset are not stored separately. Each read of Position or PositionOffset
 * splits the combined value again through PositionHelper.
 */
using System;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.AutoDeclare
{
	class MySourcePosition : ISourcePosition2
	{
		private int _nProjectHandle;
		private Guid _objectGuid;
		/// <summary>
		/// This combined line-and-offset value is returned unchanged by PositionCombination.
		/// </summary>
		private long _nPosition;
		private short _nLength;
 
		public MySourcePosition(int nProjectHandle, Guid objectGuid, long nPosition, short nLength)
		{
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			_nPosition = nPosition;
			_nLength = nLength;
		}

		#region ISourcePosition Members

		public short Length
		{
			get { return _nLength; }
		}

		/// <summary>
		/// Returns only the line part of the combined value, not the raw stored value.
		/// </summary>
		public long Position
		{
			get
			{
				long nLine;
				short nOffset;
				PositionHelper.SplitPosition(_nPosition, out nLine, out nOffset);
				return nLine;
			}
		}

		public Guid ObjectGuid
		{
			get { return _objectGuid; }
		}

		/// <summary>
		/// Returns the offset part from the same split that Position uses.
		/// </summary>
		public short PositionOffset
		{
			get
			{
				long nLine;
				short nOffset;
				PositionHelper.SplitPosition(_nPosition, out nLine, out nOffset);
				return nOffset;
			}
		}

		public long PositionCombination
		{
			get { return _nPosition; }
		}

		public int ProjectHandle
		{
			get { return _nProjectHandle; }
		}

		#endregion
	}
}
