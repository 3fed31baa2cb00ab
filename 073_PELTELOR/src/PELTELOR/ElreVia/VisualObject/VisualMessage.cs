// A message of the visualization objects for the message storage; the class was missing from the source
// (its callers use it as part 007's VisualMessage is used).
using System;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualObject
{
	internal class VisualMessage : MessageStorageMessage, IMessage, IMessage2
	{
		public VisualMessage(Guid gdObj, int nProjHandle, string stText, Severity sev, short sLength, long lPosition)
			: base(nProjHandle, gdObj, stText, (int)sev, sLength, lPosition, 0)
		{
		}

		public VisualMessage(Guid gdObj, int nProjHandle, string stText, Severity sev)
			: base(nProjHandle, gdObj, stText, (int)sev, 0, 0L, 0)
		{
		}

		public Severity Severity
		{
			get { return (Severity)base.SeverityInt; }
		}

		int IMessage.ProjectHandle
		{
			get { return base.ProjectHandle; }
		}

		Guid IMessage.ObjectGuid
		{
			get { return base.ObjectGuid; }
		}

		long IMessage.Position
		{
			get { return base.Position; }
		}

		short IMessage2.PositionOffset
		{
			get { return base.PositionOffset; }
		}

		short IMessage.Length
		{
			get { return base.Length; }
		}

		string IMessage.Text
		{
			get { return base.Text; }
		}
	}
}
