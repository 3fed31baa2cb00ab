/*
 * Provides one lazily created shared message category with the text "CANbus" and no icon, plus a
 * message type that carries a text, a severity, an object guid and a position. A message is built
 * either from a plain text and severity or from a CANErrors object, whose text, severity, guid and
 * position it copies. The project handle is fixed at -1, and the offset and length are fixed at 0.
 */
namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
	using System;
	using System.Drawing;
	using System.Resources;

	using PELTELOR.ElreVia.DeviceObject;

	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Messages;

	[TypeGuid("{20FBC011-8041-406f-BC58-EDBFA04369AA}")]
	public class CANbusMessageCategory: IMessageCategory
	{
		private static CANbusMessageCategory s_instance;

		public CANbusMessageCategory()
		{
		}

		public static CANbusMessageCategory Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new CANbusMessageCategory();
				}
				return s_instance;
			}
		}

		#region IMessageCategory Members

		public string Text
		{
			get
			{
				return "CANbus";
			}
		}

		public Icon Icon
		{
			get
			{
				return null;
			}
		}
		#endregion
	}

	public class CANbusMessage: IMessage
	{
		private long _lPosition;
		private string _stMessage;
		private Severity _severity;
		private Guid _objectGuid = Guid.Empty;

		public CANbusMessage(string stText, Severity severity)
		{
			_stMessage = stText;
			_severity = severity;
		}

		/// <summary>
		/// Text and severity come from the error's virtual members, so a PDOCOBIDError or
		/// TimingError supplies its own text. The position is a POSID_* value for NODEID, COBID and
		/// TIMING_SOLVE_INFO errors and 0 for the others.
		/// </summary>
		public CANbusMessage(CANErrors error): this(error.ErrorText, error.severity)
		{
			_objectGuid = error.ObjectGuid;
			_lPosition = error.ErrorPosition;
		}

		#region IMessage Members

		public int ProjectHandle
		{
			get
			{
				return -1;
			}
		}

		public Guid ObjectGuid
		{
			get
			{
				return _objectGuid;
			}
		}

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
				return _severity;
			}
		}

		#endregion
	}
}
