/*
 * Carries a message text and severity through the framework's message interface. It is tied to no
 * project, object or source position, so those members return fixed values: -1 for handle and
 * position, an empty Guid, and zero offset and length.
 */
namespace PELTELOR.ElreVia.CAMObject {

	public class CAMMessage : PELTELOR.ElreVia.Core.Messages.IMessage {
		private string _stMessage;
		private PELTELOR.ElreVia.Core.Messages.Severity _severity;
		public CAMMessage(string stMessage, PELTELOR.ElreVia.Core.Messages.Severity severity){
			_stMessage = stMessage;
			_severity = severity;
		}
		#region IMessage Member

		public int ProjectHandle {
			get { return -1; }
		}

		public System.Guid ObjectGuid {
			get {return System.Guid.Empty; }
		}

		public long Position {
			get { return -1; }
		}

		public short PositionOffset {
			get { return 0; }
		}

		public short Length {
			get { return 0; }
		}

		public string Text {
			get { return _stMessage; }
		}

		public PELTELOR.ElreVia.Core.Messages.Severity Severity {
			get { return _severity; }
		}

		#endregion
	}
}
