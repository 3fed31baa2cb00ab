/*
 * A message that carries only text and a severity and no source location: project handle -1, empty
 * object GUID, position and offset -1, length 0. Text can change after construction; severity
 * cannot.
 */
using System;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.BuildCommands
{
	#region BuildMessage
	public class BuildMessage : IMessage
	{
		#region fields
		private string				_stMessage	= string.Empty;
		private Severity			_severity	= Severity.Info;
		#endregion
	
		#region BuildMessage(string stMessage, Severity severity)
		public BuildMessage(string stMessage, Severity severity)
		{
			_stMessage = stMessage;
			_severity = severity;
		}
		#endregion

		public string Text
		{
			get{return _stMessage;}
			set{_stMessage = value;}
		}

		#region IMessage Members
		public Severity Severity
		{
			get { return _severity; }
		}

		public int ProjectHandle
		{
			get	{ return -1; }
		}

		public Guid ObjectGuid
		{
			get	{ return Guid.Empty; }
		}

		public long Position
		{
			get	{ return -1; }
		}

		public short PositionOffset
		{
			get { return -1; }
		}

		public short Length
		{
			get { return 0; }
		}
		#endregion
	}
	#endregion
}
