/*
 * Holds one system event's settings and loads them from a target settings section. The settings
 * are its name, description, component, event and parameter identifiers, parameter struct,
 * library, active flag, function name and position. ReadFromSection fills the fields from named
 * settings and reports whether every required value is present. IsEqualEvent compares events by
 * identifiers alone. The name builders join a fixed prefix to the event name and position, so
 * Position should be set before names are generated.
 */
using System;
using System.Text;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.TaskConfigObject
{
	[TypeGuid("{357FAACA-A279-4878-8C2F-EC7C49896FA3}")]
	[StorageVersion("3.5.1.0")]
	public class SysEvent : GenericObject2, ISysEvent
	{
		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("Eventname")]
		[StorageVersion("3.5.1.0")]
		private string _stEventname;
		public string Eventname
		{
			get { return _stEventname; }
			set { _stEventname = value; }
		}

		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("Description")]
		[StorageVersion("3.5.1.0")]
		private string _stDescription;
		public string Description
		{
			get { return _stDescription; }
			set { _stDescription = value; }
		}

		/// <summary>
		/// The identifier fields start as empty strings rather than null. Two unloaded events
		/// therefore compare equal in IsEqualEvent, and ReadFromSection still rejects them until
		/// the section supplies a value.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("stComponentId")]
		[StorageVersion("3.5.1.0")]
		private string _stComponentId = string.Empty;
		public string ComponentId
		{
			get { return _stComponentId; }
			set { _stComponentId = value; }
		}

		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("stEventId")]
		[StorageVersion("3.5.1.0")]
		private string _stEventId = string.Empty;
		public string EventId
		{
			get { return _stEventId; }
			set { _stEventId = value; }
		}

		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("stParameterId")]
		[StorageVersion("3.5.1.0")]
		private string _stParameterId = string.Empty;
		public string ParameterId
		{
			get { return _stParameterId; }
			set { _stParameterId = value; }
		}

		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("stParameterVersion")]
		[StorageVersion("3.5.1.0")]
		private string _stParameterVersion = string.Empty;
		public string ParameterVersion
		{
			get { return _stParameterVersion; }
			set { _stParameterVersion = value; }
		}

		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("ParameterStruct")]
		[StorageVersion("3.5.1.0")]
		private string _stParameterStruct;
		public string ParameterStruct
		{
			get { return _stParameterStruct; }
			set { _stParameterStruct = value; }
		}

		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("Library")]
		[StorageVersion("3.5.1.0")]
		private string _stLibrary;
		public string Library
		{
			get { return _stLibrary; }
			set { _stLibrary = value; }
		}

		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("Active")]
		[StorageVersion("3.5.1.0")]
		private bool _bActive;
		public bool Active
		{
			get { return _bActive; }
			set { _bActive = value; }
		}

		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("FunctionToCall")]
		[StorageVersion("3.5.1.0")]
		private string _stFunctionToCall;
		public string FunctionToCallName
		{
			get { return _stFunctionToCall; }
			set { _stFunctionToCall = value; }
		}

		/// <summary>
		/// Starts at -1, so any name built before a position is assigned ends in "-1", for example
		/// "Start-1".
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Deep)]
		[DefaultSerialization("Position")]
		[StorageVersion("3.5.1.0")]
		private short _sPosition = -1;
		public short Position
		{
			get { return _sPosition; }
			set { _sPosition = value; }
		}

		/// <summary>
		/// Only the component, event and parameter ids and the parameter version are compared,
		/// using ordinal string equality. Two events with different names or positions but the same
		/// four identifiers count as equal.
		/// </summary>
		public bool IsEqualEvent(ISysEvent sysevent)
		{
			if (_stComponentId == sysevent.ComponentId
				&& _stEventId == sysevent.EventId
				&& _stParameterId == sysevent.ParameterId
				&& _stParameterVersion == sysevent.ParameterVersion)
				return true;
			return false;
		}

		public bool ReadFromSection(ITargetSection tsSection)
		{
			try
			{
				// Settings with unrecognised names are skipped. A name that appears twice keeps
				// the value of its last occurrence.
				foreach (ITargetSetting tsEvent in tsSection.Settings)
				{
					switch (tsEvent.Name)
					{
						// Each value is cast to string and trimmed. A non-string value throws
						// InvalidCastException and a null value throws on Trim, and both end in
						// the catch below.
						case "eventname":
							_stEventname = ((string)(tsEvent.DefaultValue)).Trim();
							break;
						case "description":
							_stDescription = (string)tsEvent.DefaultValue;
							_stDescription = _stDescription.Trim();
							// Turns the literal two-character sequences backslash-r and
							// backslash-n into a real line break, so a multi-line description can
							// be stored on one line.
							_stDescription = _stDescription.Replace("\\r\\n", "\r\n");
							break;
						case "component-id":
							_stComponentId = (string)tsEvent.DefaultValue;
							_stComponentId = _stComponentId.Trim();
							break;
						case "event-id":
							_stEventId = (string)tsEvent.DefaultValue;
							_stEventId = _stEventId.Trim();
							break;
						case "parameter-id":
							_stParameterId = (string)tsEvent.DefaultValue;
							_stParameterId = _stParameterId.Trim();
							break;
						case "parameter-version":
							_stParameterVersion = (string)tsEvent.DefaultValue;
							_stParameterVersion = _stParameterVersion.Trim();
							break;
						case "parameter-struct":
							_stParameterStruct = ((string)(tsEvent.DefaultValue)).Trim();
							break;
						case "library":
							_stLibrary = ((string)(tsEvent.DefaultValue)).Trim();
							break;
					}
				}
			}
			catch (Exception)
			{
				// Fields assigned before the failing setting keep their new values and are not
				// rolled back.
				return false;
			}
			// Description and Library are optional, but the other six values must be non-empty. An
			// event-id of "  " trims to "" and makes this return false. Values left over from
			// defaults or an earlier call also count here.
			if (!string.IsNullOrEmpty(_stEventname)
				&& !string.IsNullOrEmpty(_stComponentId)
				&& !string.IsNullOrEmpty(_stEventId)
				&& !string.IsNullOrEmpty(_stParameterId)
				&& !string.IsNullOrEmpty(_stParameterVersion)
				&& !string.IsNullOrEmpty(_stParameterStruct))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Name is a fixed prefix plus Eventname plus Position, so Eventname "Start" with Position
		/// 2 ends in "Start2". The four variable builders differ only in prefix, so one event
		/// yields four distinct names.
		/// </summary>
		public string GetEventHandleVariable()
		{
			return "\x005F\x005F\x0068\x0045\x0076\x0074" + Eventname + _sPosition.ToString();
		}

		public string GetEventInterfaceVariable()
		{
			return "\x005F\x005F\x0068\x0049\x0074\x0066" + Eventname + _sPosition.ToString();
		}

		public string GetEventResultVariable()
		{
			return "\x005F\x005F\x0064\x0077\x0052\x0065\x0073" + Eventname + _sPosition.ToString();
		}

		public string GetCallCounterVariable()
		{
			return "\x005F\x005F\x0064\x0077\x0043\x0061\x006C\x006C\x0043\x006F\x0075\x006E\x0074" + Eventname + _sPosition.ToString();
		}

		/// <summary>
		/// Returns the event name, which is null until it is set or loaded.
		/// </summary>
		public override string ToString()
		{
			return _stEventname;
		}

		/// <summary>
		/// Encloses the given position in fixed text followed by a fixed ending. The position is
		/// passed in rather than read from an instance.
		/// </summary>
		static public string GetSysEventPositionPragma(short sPosition)
		{
			return new StringBuilder().Append("\x007B\x0070\x0020").Append(sPosition).Append("\x007D")
				.Append("\x000D").Append("\x000A").ToString();
		}

		/// <summary>
		/// Static form of the name builders that takes any ISysEvent and an explicit position
		/// instead of the instance's Position field.
		/// </summary>
		static public string GetSysEventParamPointerName(ISysEvent sysevent, short sPosition)
		{
			return "\x005F\x005F\x0070" + sysevent.Eventname + sPosition.ToString();
		}
	}
}
