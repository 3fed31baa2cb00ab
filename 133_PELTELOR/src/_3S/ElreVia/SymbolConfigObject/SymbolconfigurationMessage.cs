/*
 * Holds one symbol configuration message: its text, the guid of the object it concerns, its
 * severity and a settable length, while the project handle, position and position offset are
 * constant values.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.SymbolConfigObject
{
	[TypeGuid("{CAD0ACEB-BA9C-4375-BBC0-014711D3B1F2}")]
	[StorageVersion("3.3.0.0")] 
	public class SymbolconfigurationMessage : GenericObject2, IMessage
	{
		#region Member
		private string _stMsg;
		private Guid _objectGuid;
		private Severity _severity;
		private short _sLength;
		#endregion

		#region Default constructor
		/// <summary>
		/// Leaves the text null, the object guid as Guid.Empty, the severity at its default and the
		/// length 0 until the setters are used.
		/// </summary>
		public SymbolconfigurationMessage()
		{
		}

		/// <summary>
		/// Length is not set here and stays 0 until it is assigned.
		/// </summary>
		public SymbolconfigurationMessage(string stMsg, Guid objectGuid, Severity severity)
		{
			_stMsg = stMsg;
			_objectGuid = objectGuid;
			_severity = severity;
		}
		#endregion

		#region Properties

		#region IMessage Members

		public int ProjectHandle
		{
			get { return 0; }
		}

		public Guid ObjectGuid
		{
			get { return _objectGuid; }
            set { _objectGuid = value; }
		}

		public long Position
		{
			get { return 0; }
		}

		public Int16 PositionOffset
		{
			get { return -1; }
		}

		public Int16 Length
		{
			get { return _sLength; }
            set { _sLength = value; }
		}

		public string Text
		{
			get { return _stMsg; }
            set { _stMsg = value; }
		}

		public Severity Severity
		{
			get { return _severity; }
            set { _severity = value; }
		}
		
		#endregion
		#endregion
	}
}
