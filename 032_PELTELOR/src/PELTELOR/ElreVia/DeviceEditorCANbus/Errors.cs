/*
 * Holds CAN feature flags that can be enabled all at once, merged, compared and hashed, along with
 * CAN bus errors. Each CANErrors records an error type, format parameters and an object guid. From
 * these it derives a position id, a severity, a localized text and a text block that starts with
 * "{messageguid ...}" lines. PDOCOBIDError and TimingError replace the text for the base types
 * COBID and TIMING, which have no text branch of their own.
 */
namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
	using System;
	using System.Collections.Generic;

    using PELTELOR.ElreVia.Core.Messages;

	public struct CANFeatures
	{
		public bool bConditionalCompile;
		public bool bDiagStrings;
		public bool bSyncProducing;
		public bool bSyncPDOs;
		public bool bAsyncPDOs;
		public bool bHeartbeatProducing;
		public bool bHeartbeat;
		public bool bNodeguarding;
		public bool bModularDevices;
		public bool bDeviceScan;
		public bool bTimeProducing;

		/// <summary>
		/// bConditionalCompile is left as it was.
		/// </summary>
		public void EnableAll()
		{
			bDiagStrings = true;
			bSyncProducing = true;
			bSyncPDOs = true;
			bAsyncPDOs = true;
			bHeartbeatProducing = true;
			bHeartbeat = true;
			bNodeguarding = true;
			bModularDevices = true;
			bDeviceScan = true;
			bTimeProducing = true;
		}

		public override bool Equals(object obj)
		{
			// Only the ten feature flags are compared, not bConditionalCompile, which GetHashCode
			// also leaves out. Two values that differ only in that flag are therefore equal and
			// hash alike.
			if (obj == null || !(obj is CANFeatures))
				return false;

			CANFeatures other = (CANFeatures) obj;
			if (other.bAsyncPDOs != bAsyncPDOs ||
				other.bDeviceScan != bDeviceScan ||
				other.bDiagStrings != bDiagStrings ||
				other.bHeartbeat != bHeartbeat ||
				other.bHeartbeatProducing != bHeartbeatProducing ||
				other.bModularDevices != bModularDevices ||
				other.bNodeguarding != bNodeguarding ||
				other.bSyncPDOs != bSyncPDOs ||
				other.bSyncProducing != bSyncProducing ||
				other.bTimeProducing != bTimeProducing)
				return false;

			return true;
		}

		/// <summary>
		/// Feature flags are OR-combined, so a flag set on either side ends up set.
		/// bConditionalCompile is AND-combined: it stays true only if both sides have it true.
		/// </summary>
		public void Merge(CANFeatures features)
		{
			if (!features.bConditionalCompile)
				bConditionalCompile = false;

			if (features.bDiagStrings)
				bDiagStrings = true;

			if (features.bSyncProducing)
				bSyncProducing = true;

			if (features.bSyncPDOs)
				bSyncPDOs = true;

			if (features.bAsyncPDOs)
				bAsyncPDOs = true;

			if (features.bHeartbeatProducing)
				bHeartbeatProducing = true;

			if (features.bHeartbeat)
				bHeartbeat = true;

			if (features.bNodeguarding)
				bNodeguarding = true;

			if (features.bModularDevices)
				bModularDevices = true;

			if (features.bDeviceScan)
				bDeviceScan = true;

			if (features.bTimeProducing)
				bTimeProducing = true;
		}

		public override int GetHashCode()
		{
			// Each flag owns one bit, so the result lies in 0..1023. For example, with only
			// bAsyncPDOs and bHeartbeat set, the result is 1 | 8 = 9.
			return (bAsyncPDOs ? 1 : 0) | (bDeviceScan ? 2 : 0) | (bDiagStrings ? 4 : 0) |
				(bHeartbeat ? 8 : 0) | (bHeartbeatProducing ? 16 : 0) | (bModularDevices ? 32 : 0) |
				(bNodeguarding ? 64 : 0) | (bSyncPDOs ? 128 : 0) | (bSyncProducing ? 256 : 0) |
				(bTimeProducing ? 512 : 0);
		}
	}

	/// <summary>
	/// Base class for CAN errors/warnings/infoos
	/// </summary>
	public class CANErrors
	{
		#region Error-IDs
		/// <summary>
		/// Buspositions of sources to errors
		/// </summary>
		/// <remarks>Used by Compiler error correction</remarks>
		public const long POSID_CHECK_AND_FIX = 0x100000000;
		/// <summary>
		/// Both ids lie just above the unsigned 32-bit range. 0x100000001 is 4294967297.
		/// </summary>
		public const long POSID_COBID_CONFLICT = 0x100000001;
		#endregion

		public enum CANErrorType
		{
			/// <summary>
			/// Baudrate of a ConfigLineItem is not supported
			/// </summary>
			BAUDRATE,
			/// <summary>
			/// Timing Error in bus configuration
			/// </summary>
			TIMING,
			/// <summary>
			/// NodeID of a CAN device is used twice
			/// </summary>
			NODEID,
			/// <summary>
			/// A COB-ID is used twice
			/// </summary>
			COBID,
			/// <summary>
			/// A heartbeat is read from a node that is not producing any heartbeats
			/// </summary>
			HEARTBEAT_CONSUMING,
			/// <summary>
			/// A heartbeat consumer slave is monitoring itself (always successful)
			/// </summary>
			SELFREFERENCING_HEARTBEAT_CONSUMER,
			/// <summary>
			/// SYNC producer used twice
			/// </summary>
			MULTIPLE_SYNC_PRODUCER,
			/// <summary>
			/// Error: A baudrate stored in a DCF file was not found in the eds file
			/// </summary>
			DCF_BAUDRATE,
			/// <summary>
			/// Info: There were errors in the bus configuration settings which will be solved probably
			/// </summary>
			TIMING_SOLVE_INFO,
			// The names that the bus check (CheckCANbusSettings) gives these errors.
			MULTIPLE_SYNCCONSUMER = MULTIPLE_SYNC_PRODUCER,
			HEARTBEAT_CONSUMER_TO_ITSELF = SELFREFERENCING_HEARTBEAT_CONSUMER,
			HEARTBEAT_CONSUMER_WITHOUT_PRODUCER = HEARTBEAT_CONSUMING,
			WRONG_BAUDRATE = DCF_BAUDRATE,
			/// <summary>
			/// Each alias has the same value as an earlier member, so a switch handles it exactly
			/// like that member. For example, NOT_ALLOWED_BAUDRATE takes the BAUDRATE branch of
			/// ErrorText.
			/// </summary>
			NOT_ALLOWED_BAUDRATE = BAUDRATE,
			TIMING_GENERIC_MESSAGE = TIMING_SOLVE_INFO
		}
        
		private CANErrorType _eErrorType;
		private string[] _astParams;
		private Guid _objectGuid;
		/// <summary>
		/// Position reference for compiler error correction
		/// </summary>
		/// <remarks>This could point to one of the well-known ids of the POSID_* enumeration or to 
		/// a bus-position of an error source</remarks>
		private long _lPosition;

		/// <summary>
		/// The params array is stored as passed. Only NODEID, COBID and TIMING_SOLVE_INFO set a
		/// position; every other type keeps 0, which the "{p ...}" line of LanguageModel then
		/// writes out.
		/// </summary>
		internal CANErrors(CANErrorType eType, Guid objectGuid, params string[] stParams)
		{
			_astParams = stParams;
			_objectGuid = objectGuid;
			_eErrorType = eType;
			switch (_eErrorType)
			{
				case CANErrorType.NODEID:
				case CANErrorType.COBID:
					// Marks CAN error for compiler error correction
					_lPosition = POSID_COBID_CONFLICT;
					break;
				case CANErrorType.TIMING_SOLVE_INFO:
					// This is a solution proposal (when compiling)
					_lPosition = POSID_CHECK_AND_FIX;
					break;
			}
		}

		public string[] Params
		{
			get
			{
				return _astParams;
			}
		}

		/// <summary>
		/// NODEID and COBID give Error, TIMING_SOLVE_INFO gives Information, and every other type
		/// gives Warning. As a result, a PDOCOBIDError is an Error and a TimingError is a Warning.
		/// </summary>
		internal virtual Severity severity
		{
			get
			{
				Severity severity = Severity.Warning;
				if (_eErrorType == CANErrorType.NODEID)
				{
					severity = Severity.Error;
				}
				else if (_eErrorType == CANErrorType.TIMING_SOLVE_INFO)
				{
					severity = Severity.Information;
				}
				else if (_eErrorType == CANErrorType.COBID)
				{
					severity = Severity.Error;
				}
				return severity;
			}
		}

		internal Guid ObjectGuid
		{
			get
			{
				return _objectGuid;
			}
			set
			{
				_objectGuid = value;
			}
		}

		public virtual string ErrorText
		{
			get
			{
				string stError = string.Empty; 
				// Each branch expects a certain number of parameters: BAUDRATE needs two plus an
				// optional third, MULTIPLE_SYNC_PRODUCER needs one, and
				// SELFREFERENCING_HEARTBEAT_CONSUMER and NODEID need two each. The remaining
				// branches pass the whole array as format arguments. TIMING and COBID have no
				// branch, so they return the empty string here.
				switch(_eErrorType)
				{
					case CANErrorType.BAUDRATE:
						stError = string.Format(Strings.ErrorBaudrateNotSupported, _astParams[0], _astParams[1]);
						// With the parameters {"a", "b", ""}, no " : " suffix is added, because
						// the third parameter is empty.
						if (_astParams.Length > 2 && ! string.IsNullOrEmpty(_astParams[2]))
						{
							stError = stError + " : " + _astParams[2];
						}
						break;
					case CANErrorType.MULTIPLE_SYNC_PRODUCER:
						stError = Strings.ErrorMultipleSyncProducer + " : " + _astParams[0];
						break;
					case CANErrorType.HEARTBEAT_CONSUMING:
						stError = string.Format(Strings.ErrorNoHeartbeatProducer, _astParams);
						break;
					case CANErrorType.SELFREFERENCING_HEARTBEAT_CONSUMER:
						stError = string.Format(Strings.ErrorSelfReferencingConsumer, _astParams[0], _astParams[1]);
						break;
					case CANErrorType.NODEID:
						stError = string.Format(Strings.ErrorNodeIdDouble, _astParams[0]) + " : " + _astParams[1];
						break;
					case CANErrorType.DCF_BAUDRATE:
						stError = string.Format(Strings.Error_DCFBaudrateWrong, _astParams);
						break;
					case CANErrorType.TIMING_SOLVE_INFO:
						stError = string.Format(Strings.InfoTimingErrorsSolving, _astParams);
						break;
				}
				return stError;
			}
		}

		public long ErrorPosition
		{
			get
			{
				return _lPosition;
			}
		}

		public string LanguageModel
		{
			get
			{
				string stError = ErrorText;
				string stModel = string.Empty;
				string messageSeverity;
				// Any severity other than the three handled here returns an empty string, so no
				// lines are written.
				if (severity == Severity.Error)
				{
					messageSeverity = "error";
				}
				else if (severity == Severity.Information)
				{
					messageSeverity = "info";
				}
				else if (severity == Severity.Warning)
				{
					messageSeverity = "warning";
				}
				else
				{
					return string.Empty;
				}
				// The guid and position lines are written only for a non-empty guid.
				if (_objectGuid != Guid.Empty)
				{
					stModel += string.Format("{{messageguid '{0}'}}\n", _objectGuid);
					// Doubled braces are literal braces in string.Format. A COBID error therefore
					// writes "{p 4294967297 }".
					stModel += string.Format("{{p {0} }}\n", ErrorPosition);
				}
				// The same message line is written twice, tagged show_precompile and show_compile.
				// The block ends with "\n\r".
				stModel += string.Format("{{{0} '{1}' show_precompile}}\n", messageSeverity, stError);
				stModel += string.Format("{{{0} '{1}' show_compile}}\n\r", messageSeverity, stError);
				return stModel;
			}
		}
	}

	public class PDOCOBIDError : CANErrors
	{
		public enum PDOCOBIDErrorType
		{
			INVALID_COBID,
			DUPLICATE_COBID
		}

		private PDOCOBIDErrorType _eType;
		/// <summary>
		/// The list is filled by the caller after construction. ErrorText asserts that it is not
		/// empty and reads the first entry.
		/// </summary>
		public List<PDO> lAffectedPDOs = new List<PDO>();
        
		internal PDOCOBIDError(PDOCOBIDErrorType eType, Guid objectGuid) : base(CANErrorType.COBID, objectGuid)
		{
			_eType = eType;
		}

		public override string ErrorText
		{
			get
			{
				string stError = string.Empty;

				System.Diagnostics.Debug.Assert(lAffectedPDOs.Count>0);

				String stPDOs = string.Empty;
				int i = 0;
				// The COB-ID comes from the first PDO only. For example, 0x181 becomes "16#181".
				UInt32 uiCOBId = lAffectedPDOs[0].pdodata.uiCobID;
				string stBusCOBId = "16#" + uiCOBId.ToString("X");

				foreach (PDO pdo in lAffectedPDOs)
				{
					// The accumulated text is passed through string.Format after each append,
					// which fills that PDO's placeholder at once. Devices A (PDO 0x1800) and B
					// (PDO 0x1801) give "A (PDO 16#1800), B (PDO 16#1801)".
					stPDOs = stPDOs + pdo.stDeviceName + " (PDO 16#{0})";

					stPDOs = string.Format(stPDOs, pdo.uiPDOIndex.ToString("X"));
					if (++i < lAffectedPDOs.Count)
					{
						stPDOs += ", ";
					}
				}

				// A duplicate puts the PDO list after the message, while an invalid COB-ID puts it
				// before the message.
				switch (_eType)
				{
					case PDOCOBIDErrorType.DUPLICATE_COBID:
						stError = string.Format(Strings.ErrorDoubleCobID, stBusCOBId) + " : " + stPDOs;
						break;
					case PDOCOBIDErrorType.INVALID_COBID:
						stError = stPDOs + ": " + string.Format(Strings.ErrorCobIDOutsideRange,  stBusCOBId);
						break;
				}
				return stError;
			}
		}
	}

	public class TimingError : CANErrors
	{
		public enum TimingErrorType
		{
			HEARTBEAT,
			NODEGUARDING,
			TIME,
			HEARTBEAT_CONSUMING,
			SYNC_TIME,
			// The names that the bus check (CheckCANbusSettings) gives these errors.
			HEARTBEAT_PRODUCING_TIME = HEARTBEAT,
			TIME_PRODUCING_TIME = TIME,
			HEARTBEAT_CONSUMING_TIME = HEARTBEAT_CONSUMING,
			GUARD_TIME = NODEGUARDING
		}

		private TimingErrorType _eTimingType;

		public override string ErrorText
		{
			get
			{
				string stError = string.Empty;
				// The timing subtype chooses the resource string, and all stored parameters are
				// passed as format arguments. SYNC_TIME has no alias, and every alias maps onto
				// one of these cases.
				switch (_eTimingType)
				{
					case TimingErrorType.HEARTBEAT:
						stError = string.Format(Strings.ErrorHeartbeatTiming, Params);
						break;
					case TimingErrorType.HEARTBEAT_CONSUMING:
						stError = string.Format(Strings.ErrorHeartbeatConsumerTiming, Params);
						break;
					case TimingErrorType.NODEGUARDING:
						stError = string.Format(Strings.ErrorNodeGuardingTiming, Params);
						break;
					case TimingErrorType.SYNC_TIME:
						stError = string.Format(Strings.ErrorSyncTiming, Params);
						break;
					case TimingErrorType.TIME:
						stError = string.Format(Strings.Error_TIMEIntervall, Params);
						break;
				}
				return stError;
			}
		}

		public TimingErrorType ErrorType
		{
			get
			{
				return _eTimingType;
			}
		}

		/// <summary>
		/// The base type is always TIMING, so the position stays 0 and the severity is Warning.
		/// </summary>
		internal TimingError(TimingErrorType eType, Guid objectGuid, params string[] astParams):base(CANErrorType.TIMING, objectGuid, astParams)
		{
			_eTimingType = eType;
		}
	}
}
