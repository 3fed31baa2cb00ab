/*
 * A stored message carrying object, project, text and severity. It exposes these values through
 * IMessage and IMessage2 by forwarding each explicit member to the base class.
 */
using System;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	internal class VisualMessage : MessageStorageMessage, IMessage, IMessage2
	{
		public VisualMessage(Guid gdObj, int nProjHandle, string stText, Severity sev, short sLength, long lPosition)
			: base(nProjHandle, gdObj, stText, (int)sev, sLength, lPosition, 0)
		{
		}

		/// <summary>
		/// Shorter form for messages without a location: length and position are 0.
		/// </summary>
		public VisualMessage(Guid gdObj, int nProjHandle, string stText, Severity sev)
			: base(nProjHandle, gdObj, stText, (int)sev, 0, 0L, 0)
		{
		}

		public Severity Severity
		{
			// Severity is kept as an int in the base, so this casts it back.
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
