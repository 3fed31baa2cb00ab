/*
 * Defines a message category and a plain message for package designer output. The message carries
 * only text and severity. Its project handle, position, offset and length are zero and its object
 * GUID is Guid.Empty, so it points at no location. The category has no icon and takes its name
 * from resources.
 */
using System;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.PackageManagement {
	[TypeGuid("{8798C11D-15BA-4EC2-A4C8-BCB8F2D59A48}")]
	public class PackageDesignerMessageCategory : IMessageCategory {
		public static readonly IMessageCategory Singleton = new PackageDesignerMessageCategory();

		#region IMessageCategory Members

		public System.Drawing.Icon Icon {
			get { return null; }
		}

		public string Text {
			get {
				return Properties.Resources.MessageCategoryName;
			}
		}

		#endregion
	}

	public class PackageDesignerMessage : IMessage {
		private string _stMessage;
		private Severity _severity;

		public PackageDesignerMessage(Severity severity, string stMessage) {
			_stMessage = stMessage;
			_severity = severity;
		}

		public int ProjectHandle {
			get { return 0; }
		}

		public Guid ObjectGuid {
			get { return Guid.Empty; }
		}

		public long Position {
			get { return 0; }
		}

		public short PositionOffset {
			get { return 0; }
		}

		public short Length {
			get { return 0; }
		}

		public string Text {
			get {
				return _stMessage;
			}
			set {
				_stMessage = value;
			}
		}

		public Severity Severity {
			get {
				return _severity;
			}
			set {
				_severity = value;
			}
		}
	}
}
