/*
 * Supplies one shared category for CAM messages, labelled Cam and without an icon. Instance
 * creates it on first access and returns the same object afterwards.
 */
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.CAMObject {
	[TypeGuid("{DE128929-86DD-4c5e-82C8-09AA2F3D8ABE}")]
	public class CAMMessageCategory : IMessageCategory {
		private static CAMMessageCategory s_instance;

		public static CAMMessageCategory Instance {
			get {
				if (s_instance == null)
					s_instance = new CAMMessageCategory();
				return s_instance;
			}
		}

		#region IMessageCategory Member

		public string Text {
			get { return "Cam"; /*$NON-NLS-1$*/ }
		}

		public Icon Icon {
			get { return null; }
		}

		#endregion
	}
}
