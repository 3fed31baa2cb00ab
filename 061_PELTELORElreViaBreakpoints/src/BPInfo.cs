using System;

namespace PELTELOR.ElreVia.Breakpoints
{
	/// <summary>
	/// Where the application halts: the object and the position of the current statement.
	/// </summary>
	internal struct BPInfo
	{
		public int nProjectHandle;
		public Guid objectGuid;
		public long nPosition;
		public int nLength;
	}
}
