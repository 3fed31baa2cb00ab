namespace PELTELOR.ElreVia.ProfinetIO.OnlineServices
{
	using System;
	using System.Collections.Generic;

	using PELTELOR.ElreVia.ProfinetIO.OnlineStatus;
	using PELTELOR.ElreVia.ProfinetIO.PNStructures;
	using PELTELOR.ElreVia.ProfinetIO.Scan;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Online;
	using PELTELOR.ElreVia.DeviceObject;
	using System.Windows.Forms;

	/// <summary>
	/// Request and reply of a diagnosis read. API, slot and subslot go out, and the reply is
	/// decoded into a list of alarms.
	/// </summary>
	internal class GetDiagCommand
	{
		private uint _API;
		private ushort _Slot;
		private ushort _Subslot;
		private List<AlarmNotification> alarms = new List<AlarmNotification>();

		public GetDiagCommand()
		{
		}
		/// <summary>
		/// Gets or sets the API.
		/// </summary>
		/// <value>The API.</value>
		public uint API
		{
			get
			{
				return this._API;
			}
			set
			{
				this._API = value;
			}
		}
		/// <summary>
		/// Gets or sets the slot.
		/// </summary>
		/// <value>The slot.</value>
		public ushort Slot
		{
			get
			{
				return this._Slot;
			}
			set
			{
				this._Slot = value;
			}
		}
		/// <summary>
		/// Gets or sets the subslot.
		/// </summary>
		/// <value>The subslot.</value>
		public ushort Subslot
		{
			get
			{
				return this._Subslot;
			}
			set
			{
				this._Subslot = value;
			}
		}

		/// <summary>
		/// Writes the specified writer.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="etcService">The etc service.</param>
		public void Write(IDataNodeWriter writer, ProfinetOnlineService etcService)
		{
			// This order and these widths (uint, ushort, ushort) are the request layout.
			// Reordering or retyping them changes the bytes sent.
			writer.Write(API);
			writer.Write(Slot);
			writer.Write(Subslot);
		}
		internal List<AlarmNotification> Alarms
		{
			get
			{
				return this.alarms;
			}
		}
		/// <summary>
		/// Reads the specified reader.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <param name="etcService">The etc service.</param>
		/// <returns>True</returns>
		public bool Read(IServiceTagReader reader, ProfinetOnlineService etcService)
		{
			// Each read starts a new list, so a repeated reply never appends to earlier results. A
			// caller still holding the old list keeps its old contents.
			this.alarms = new List<AlarmNotification>();

			// With a count of zero the list stays empty, but the rest of the tag is still consumed
			// below.
			ushort alarmCount = reader.ReadUShort();
			for (ushort i = 0; i < alarmCount; i++)
			{
				AlarmNotification alarm = new AlarmNotification();

				uint seconds = reader.ReadUInt();
				// The time is seconds since 1970-01-01 with an Unspecified DateTime kind. For
				// example, 86400 gives 1970-01-02 00:00.
				DateTime epoche = new DateTime(1970, 1, 1);
				alarm.AlarmTime = epoche.AddSeconds(seconds);

				// This byte is read and discarded so the fields after it stay in place.
				reader.ReadByte();

				alarm.Type = reader.ReadByte();
				ushort length = reader.ReadUShort();
				alarm.VersionHigh = reader.ReadByte();
				alarm.VersionLow = reader.ReadByte();
				alarm.AlarmType = (PNAlarmType)reader.ReadUShort();
				alarm.API = reader.ReadUInt();
				alarm.Slot = reader.ReadUShort();
				alarm.Subslot = reader.ReadUShort();
				alarm.ModuleIdent = reader.ReadUInt();
				alarm.SubmoduleIdent = reader.ReadUInt();
				alarm.AlarmSpecifier = reader.ReadUShort();
				// The user structure identifier is present only when length exceeds 26. Otherwise
				// hasUSI stays false and UserStructIdentifier stays 0.
				if (length > 26)
				{
					alarm.hasUSI = true;
					alarm.UserStructIdentifier = reader.ReadUShort();
				}
				if (length > 28)
				{
					// When length exceeds 28, the record carries a fixed 36-byte data area. Only
					// the used part is kept and the padding is skipped, so the next record starts
					// at the right byte. Length 40 keeps 12 bytes and skips 24; length 100 keeps
					// 36 and skips 0.
					int alarmDataLenght = Math.Min(length - 28, 36);
					byte[] alarmData = reader.ReadBytes(alarmDataLenght);
					byte[] dummy = reader.ReadBytes(36 - alarmDataLenght);
					alarm.AlarmData = alarmData;
				}
				this.alarms.Add(alarm);
			}
			// Consumes whatever trails the records so the tag is read to its end.
			reader.ReadBytes();
			return true;
		}
	}


	/// <summary>
	/// One decoded alarm. AlarmData is an empty array unless data followed in the record.
	/// </summary>
	internal class AlarmNotification
	{
		private DateTime _alarmTime;
		private byte _Type;
		private byte _VersionHigh;
		private byte _VersionLow;
		private PNAlarmType _AlarmType;
		private uint _API;
		private ushort _Slot;
		private ushort _Subslot;
		private uint _ModuleIdent;
		private uint _SubmoduleIdent;
		private ushort _AlarmSpecifier;

		internal bool hasUSI = false;
		private ushort _UserStructIdentifier;
		private byte[] _AlarmData = new byte[0];

		/// <summary>
		/// Gets or sets the alarm time.
		/// </summary>
		/// <value>The alarm time.</value>
		public DateTime AlarmTime
		{
			get
			{
				return this._alarmTime;
			}
			set
			{
				this._alarmTime = value;
			}
		}
		/// <summary>
		/// Gets or sets the type.
		/// </summary>
		/// <value>The type.</value>
		public byte Type
		{
			get
			{
				return this._Type;
			}
			set
			{
				this._Type = value;
			}
		}

		/// <summary>
		/// Gets or sets the high version of the version.
		/// </summary>
		/// <value>The high version.</value>
		public byte VersionHigh
		{
			get
			{
				return this._VersionHigh;
			}
			set
			{
				this._VersionHigh = value;
			}
		}
		/// <summary>
		/// Gets or sets the low version of the version.
		/// </summary>
		/// <value>The low version.</value>
		public byte VersionLow
		{
			get
			{
				return this._VersionLow;
			}
			set
			{
				this._VersionLow = value;
			}
		}

		/// <summary>
		/// Gets or sets the type of the alarm.
		/// </summary>
		/// <value>The type of the alarm.</value>
		public PNAlarmType AlarmType
		{
			get
			{
				return this._AlarmType;
			}
			set
			{
				this._AlarmType = value;
			}
		}
		/// <summary>
		/// Gets or sets the API.
		/// </summary>
		/// <value>The API.</value>
		public uint API
		{
			get
			{
				return this._API;
			}
			set
			{
				this._API = value;
			}
		}
		/// <summary>
		/// Gets or sets the slot.
		/// </summary>
		/// <value>The slot.</value>
		public ushort Slot
		{
			get
			{
				return this._Slot;
			}
			set
			{
				this._Slot = value;
			}
		}
		/// <summary>
		/// Gets or sets the subslot.
		/// </summary>
		/// <value>The subslot.</value>
		public ushort Subslot
		{
			get
			{
				return this._Subslot;
			}
			set
			{
				this._Subslot = value;
			}
		}

		/// <summary>
		/// Gets or sets the module ident.
		/// </summary>
		/// <value>The module ident.</value>
		public uint ModuleIdent
		{
			get
			{
				return this._ModuleIdent;
			}
			set
			{
				this._ModuleIdent = value;
			}
		}
		/// <summary>
		/// Gets or sets the submodule ident.
		/// </summary>
		/// <value>The submodule ident.</value>
		public uint SubmoduleIdent
		{
			get
			{
				return this._SubmoduleIdent;
			}
			set
			{
				this._SubmoduleIdent = value;
			}
		}
		/// <summary>
		/// Gets or sets the alarm specifier.
		/// </summary>
		/// <value>The alarm specifier.</value>
		public ushort AlarmSpecifier
		{
			get
			{
				return this._AlarmSpecifier;
			}
			set
			{
				this._AlarmSpecifier = value;
			}
		}

		/// <summary>
		/// Gets or sets the user struct identifier.
		/// </summary>
		/// <value>The user struct identifier.</value>
		public ushort UserStructIdentifier
		{
			get
			{
				return this._UserStructIdentifier;
			}
			set
			{
				this._UserStructIdentifier = value;
			}
		}
		public byte[] AlarmData
		{
			get
			{
				return this._AlarmData;
			}
			set
			{
				this._AlarmData = value;
			}
		}
	}
}
